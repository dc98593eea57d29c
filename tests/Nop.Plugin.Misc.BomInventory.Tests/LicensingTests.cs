/*
 * Drives the configuration page, the saving of licence keys and the licence heartbeat over HTTP,
 * then reads the stored BomInventorySettings back to see what was recorded. LicensingTests share
 * one SettingsHost, so settings one test writes stay in the database for the others.
 * HeartbeatTests instead use a database of their own and call ILicenseHeartbeatService directly,
 * without a web host, to check when a check is sent and what a refusal leaves behind.
 */
using Nop.Plugin.Misc.BomInventory.Licensing;
using Nop.Services.Configuration;

namespace Nop.Plugin.Misc.BomInventory.Tests;

public sealed class SettingsHost : IAsyncLifetime
{
    public TestHost Host { get; private set; }

    /// <summary>
    /// xUnit calls this before the first test of the class and DisposeAsync after the last, so one
    /// process and one database serve the whole class.
    /// </summary>
    public async Task InitializeAsync() => Host = await TestHost.StartAsync();

    public async Task DisposeAsync() => await Host.DisposeAsync();
}

/// <summary>The configuration page, the licence key and the heartbeat; the licence server always refuses.</summary>
public class LicensingTests(SettingsHost fixture) : IClassFixture<SettingsHost>
{
    private TestHost Host => fixture.Host;

    /// <summary>
    /// Loads the settings through ISettingService in a new scope on every call, so each assertion
    /// reads what is stored at that moment.
    /// </summary>
    private Task<BomInventorySettings> SettingsAsync() =>
        Host.Nop.GetAsync<ISettingService, BomInventorySettings>(s => s.LoadSettingAsync<BomInventorySettings>());

    [Fact]
    public async Task ConfigurePage_SavesEnabledAndDeleteDataOnUninstall()
    {
        var page = await Host.PostAsync("/Admin/BomInventoryConfiguration/Configure", "/Admin/BomInventoryConfiguration/Configure",
            ("Enabled", "false"), ("DeleteDataOnUninstall", "true"));

        Assert.Contains("The plugin has been updated successfully.", page);
        var settings = await SettingsAsync();
        Assert.False(settings.Enabled);
        Assert.True(settings.DeleteDataOnUninstall);
    }

    [Fact]
    public async Task SaveLicense_BlankKeepsTheTrial_GarbledIsRefused_AndTheHeartbeatRefusalIsRecorded()
    {
        const string form = "/Admin/BomInventoryConfiguration/Configure";
        // A key of only spaces is taken as blank: the save succeeds, the trial stays in force, and
        // the online check that follows records the HTTP 403.
        var page = await Host.PostAsync(form, "/Admin/BomInventoryConfiguration/SaveLicense", ("LicenseKey", "  "));
        Assert.Contains("The license key was saved.", page);
        Assert.Contains("Running in trial mode on localhost.", page);
        Assert.Equal("HTTP 403", (await SettingsAsync()).OnlineValidationLastError);

        // A key with the expected prefix but unusable content is refused on the page, yet the last
        // assertion shows the raw value is still stored.
        page = await Host.PostAsync(form, "/Admin/BomInventoryConfiguration/SaveLicense", ("LicenseKey", "LSIG1.garbled.key"));
        Assert.Contains("The value pasted is not a valid license key for this product.", page);
        Assert.Contains("Running in trial mode on localhost.", page);
        Assert.Equal("LSIG1.garbled.key", (await SettingsAsync()).LicenseKey);
    }

    [Fact]
    public async Task HeartbeatTask_RunNow_RecordsTheRefusal()
    {
        var tasks = await Host.GetAsync("/Admin/ScheduleTask/List");
        // Takes the id from the first RunNow link in the task list; the assertion below confirms
        // that this run was the heartbeat task.
        var id = System.Text.RegularExpressions.Regex.Match(tasks, "RunNow/(\\d+)").Groups[1].Value;

        var page = await Host.PostAsync("/Admin/ScheduleTask/List", $"/Admin/ScheduleTask/RunNow/{id}");

        // The quotes arrive HTML-encoded, hence &quot; in the expected text.
        Assert.Contains("The task &quot;BOM Inventory license validation&quot; has run", page);
        Assert.Equal("HTTP 403", (await SettingsAsync()).OnlineValidationLastError);
    }
}

public class HeartbeatTests
{
    [Fact]
    public async Task RunDue_SendsOnlyWhenNoAnswerIsFresh_AndARefusalNeverLicenses()
    {
        await using var nop = await TestNop.CreateAsync();
        // An answer received one hour ago counts as fresh, so the first run makes no attempt and
        // OnlineValidationLastAttemptAtUtc stays empty.
        var received = DateTime.UtcNow.AddHours(-1).ToString("O");
        await nop.RunAsync<ISettingService>(s => s.SaveSettingAsync(new BomInventorySettings { Enabled = true, OnlineValidationReceivedAtUtc = received }));

        await nop.RunAsync<ILicenseHeartbeatService>(s => s.RunDueAsync());
        var settings = await nop.GetAsync<ISettingService, BomInventorySettings>(s => s.LoadSettingAsync<BomInventorySettings>());
        Assert.Empty(settings.OnlineValidationLastAttemptAtUtc);

        // Saving a new settings object without OnlineValidationReceivedAtUtc removes the fresh
        // answer, so this run calls the server and records the attempt time and the HTTP 403.
        await nop.RunAsync<ISettingService>(s => s.SaveSettingAsync(new BomInventorySettings { Enabled = true }));
        await nop.RunAsync<ILicenseHeartbeatService>(s => s.RunDueAsync());
        settings = await nop.GetAsync<ISettingService, BomInventorySettings>(s => s.LoadSettingAsync<BomInventorySettings>());
        Assert.NotEmpty(settings.OnlineValidationLastAttemptAtUtc);
        Assert.Equal("HTTP 403", settings.OnlineValidationLastError);

        // A refusal does not license the plugin: the status stays invalid and, once two active
        // recipes exist, IsRecipeActivationLockedAsync(0) reports a lock, matching the two-recipe
        // trial limit shown on the pages.
        var status = await nop.GetAsync<IBomInventoryLicenseService, BomInventoryLicenseStatus>(s => s.GetStatusAsync());
        Assert.False(status.IsValid);
        Assert.True(await nop.GetAsync<IBomInventoryLicenseService, bool>(async s =>
        {
            await nop.AddRecipeAsync(5, Domain.RecipeDeductionMode.AssembleOnSale, true);
            await nop.AddRecipeAsync(6, Domain.RecipeDeductionMode.AssembleOnSale, true);
            return await s.IsRecipeActivationLockedAsync(0);
        }));
    }
}
