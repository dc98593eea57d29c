/*
 * Starts the stub web host as a separate dotnet process on a free loopback port, points it at a
 * new TestNop database through an environment variable, and polls until it answers. GetAsync and
 * PostAsync then keep cookies across calls, and PostAsync first loads the form page to copy its
 * antiforgery token into the post. Disposal stops the process tree and only then drops the
 * database.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Nop.Plugin.Misc.BomInventory.Tests;

/// <summary>
/// The stand-in host (stubs/Nop.Web) started as its own process on 127.0.0.1 over a TestNop database, and a
/// browser-like client with cookies that posts forms with their antiforgery token.
/// </summary>
public sealed class TestHost : IAsyncDisposable
{
    private readonly Process _process;

    private TestHost(TestNop nop, Process process, int port)
    {
        Nop = nop;
        _process = process;
        // The cookie container keeps the antiforgery and language cookies between requests, and
        // redirects after a post are followed so callers read the final page.
        Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true })
        {
            BaseAddress = new Uri($"http://127.0.0.1:{port}")
        };
    }

    public TestNop Nop { get; }
    public HttpClient Client { get; }

    public static async Task<TestHost> StartAsync(bool install = true)
    {
        var nop = await TestNop.CreateAsync(install);
        // Binding to port 0 lets the OS choose a free port, which is read and then released for
        // the host process to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // AppContext.BaseDirectory ends in a separator, and trimming it lets Parent work: for
        // bin/Debug/net10.0/ the configuration is Debug, used below to find the stub host built
        // the same way.
        var binary = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var configuration = binary.Parent!.Name;
        var root = binary;
        // Walks up from the test output to the first directory that contains stubs/Nop.Web.
        while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "Nop.Web")))
            root = root.Parent!;

        var start = new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(root.FullName, "stubs", "Nop.Web", "bin", configuration, "net10.0", "Nop.Web.dll"), $"--Port={port}" },
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        // The double underscore maps to ConnectionStrings:Nop in .NET configuration, so the host
        // uses this test's database.
        start.Environment["ConnectionStrings__Nop"] = nop.ConnectionString;
        var process = Process.Start(start)!;
        var output = new System.Text.StringBuilder();
        // Output events arrive on other threads, hence the lock; the collected text is shown only
        // if startup fails.
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        var host = new TestHost(nop, process, port);
        // Polls every 250 ms. Any HTTP response, whatever its status, means the host is up, while
        // a connection error is retried up to 120 times as long as the process is still running.
        for (var i = 0; ; i++)
        {
            try
            {
                await host.Client.GetAsync("/Admin/Plugin/List");
                return host;
            }
            catch (HttpRequestException) when (i < 120 && !process.HasExited)
            {
                await Task.Delay(250);
            }
            catch (HttpRequestException exception)
            {
                // On giving up, the process and the database are cleaned up and the host's
                // captured output is put into the exception.
                await host.DisposeAsync();
                throw new InvalidOperationException($"The host did not start: {output}", exception);
            }
        }
    }

    public async Task<string> GetAsync(string path)
    {
        var response = await Client.GetAsync(path);
        var html = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"GET {path}: {(int)response.StatusCode} {html}");
        return html;
    }

    /// <summary>Posts the fields, with the antiforgery token of the page the form is on, and reads the page it leads to.</summary>
    public async Task<string> PostAsync(string formPage, string action, params (string Name, string Value)[] fields)
    {
        // The token is read from the hidden field in the form page's HTML; if none is found, an
        // empty token is posted.
        var token = Regex.Match(await GetAsync(formPage), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var response = await Client.PostAsync(action, new FormUrlEncodedContent(fields
            .Select(f => new KeyValuePair<string, string>(f.Name, f.Value))
            .Append(new("__RequestVerificationToken", token))));
        var html = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"POST {action}: {(int)response.StatusCode} {html}");
        return html;
    }

    public async ValueTask DisposeAsync()
    {
        Client.Dispose();
        // Kill(true) ends the whole process tree, and the database is dropped only after the
        // process has exited.
        _process.Kill(true);
        await _process.WaitForExitAsync();
        await Nop.DisposeAsync();
    }
}
