// Stand-in for nopCommerce's Nop.Web start: loads the plugins found in Plugins/*/plugin.json, registers the
// host's services and every INopStartup, sets MVC up as nopCommerce does and updates plugins whose version changed.
using System.Reflection;
using FluentValidation;
using FluentValidation.AspNetCore;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure.Extensions;

// Unlike nopCommerce, which serves its public storefront at the site root, this host listens only
// on the loopback address, on the Port setting or 5080, and sends the root to the admin plugin
// list.
var contentRoot = AppContext.BaseDirectory;
for (var dir = new DirectoryInfo(contentRoot); dir is not null; dir = dir.Parent)
{
    if (File.Exists(Path.Combine(dir.FullName, "Nop.Web.csproj")))
    {
        contentRoot = dir.FullName;
        break;
    }
}

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = contentRoot });
builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration["Port"] ?? "5080"}");

var pluginsFolder = Path.Combine(contentRoot, "Plugins");
var plugins = new PluginsInfo(Directory.Exists(pluginsFolder)
    ? Directory.GetFiles(pluginsFolder, "plugin.json", SearchOption.AllDirectories).Select(PluginDescriptor.Load)
    : []);
AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
    plugins.Descriptors.Select(d => d.Assembly).FirstOrDefault(a => a.GetName().Name == new AssemblyName(e.Name).Name);

var mvc = builder.Services.AddControllersWithViews()
    .AddRazorRuntimeCompilation()
    .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);
foreach (var descriptor in plugins.Descriptors)
    mvc.AddApplicationPart(descriptor.Assembly);
builder.Services.AddFluentValidationAutoValidation();
builder.Services.AddValidatorsFromAssemblies(TypeFinder.Assemblies, ServiceLifetime.Scoped);
builder.Services.AddNopServices(builder.Configuration, plugins);

var app = builder.Build();
await HostDatabase.EnsureCreatedAsync(app.Services);
using (var scope = app.Services.CreateScope())
{
    foreach (var descriptor in plugins.Descriptors)
        await scope.ServiceProvider.GetRequiredService<PluginLifecycle>().UpdateAsync(descriptor);
}

app.UseRouting();
foreach (var startup in Nop.Web.Framework.Infrastructure.Extensions.ServiceCollectionExtensions.Startups())
    startup.Configure(app);
app.MapControllerRoute("areas", "{area:exists}/{controller=Plugin}/{action=List}/{id?}");
app.MapGet("/", () => Results.Redirect("/Admin/Plugin/List"));
app.Run();
