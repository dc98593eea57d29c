/*
 * Installs, updates and uninstalls the plugin through the host's PluginLifecycle, each test on a
 * new TestNop database, and checks the outcome both in PostgreSQL catalogs and tables and through
 * nopCommerce services. Before the update test runs, raw SQL rewinds the database to an older
 * shape, so the migrations and the string seeding have real work to do.
 */
using Nop.Core.Domain.Cms;
using Nop.Plugin.Misc.BomInventory.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;

namespace Nop.Plugin.Misc.BomInventory.Tests;

public class LifecycleTests
{
    /// <summary>
    /// Assembly-qualified type name under which the heartbeat schedule task is registered and
    /// looked up.
    /// </summary>
    private const string TaskType = "Nop.Plugin.Misc.BomInventory.Services.ScheduleTasks.LicenseHeartbeatTask, Nop.Plugin.Misc.BomInventory";

    [Fact]
    public async Task Install_CreatesTablesSettingsWidgetStringsPermissionsAndTask()
    {
        await using var nop = await TestNop.CreateAsync();

        // information_schema and pg_indexes are PostgreSQL catalogs; the plugin's tables and
        // indexes all carry the LSBI_ prefix.
        Assert.Equal(2L, await nop.ScalarAsync("SELECT count(*) FROM information_schema.tables WHERE table_name IN ('LSBI_ProductRecipe', 'LSBI_RecipeComponent')"));
        Assert.Equal(3L, await nop.ScalarAsync("SELECT count(*) FROM pg_indexes WHERE indexname LIKE 'IX_LSBI_%'"));
        Assert.True((await nop.GetAsync<ISettingService, BomInventorySettings>(s => s.LoadSettingAsync<BomInventorySettings>())).Enabled);
        Assert.Contains("Misc.BomInventory", (await nop.GetAsync<ISettingService, WidgetSettings>(s => s.LoadSettingAsync<WidgetSettings>())).ActiveWidgetSystemNames);
        // Each resource is seeded once per language, and the two assertions below show language 1
        // is English and language 2 Spanish, hence the factor of 2.
        Assert.Equal((long)BomInventoryLocaleResources.Resources.Count * 2,
            await nop.ScalarAsync("SELECT count(*) FROM \"LocaleStringResource\" WHERE \"ResourceName\" LIKE 'Plugins.Misc.BomInventory.%'"));
        Assert.Equal("Inventario por receta y kits", await nop.GetAsync<ILocalizationService, string>(s => s.GetResourceAsync("Plugins.Misc.BomInventory.Menu.Root", 2)));
        Assert.Equal("Kit & Recipe Inventory", await nop.GetAsync<ILocalizationService, string>(s => s.GetResourceAsync("Plugins.Misc.BomInventory.Menu.Root", 1)));
        // Every permission the plugin declares must be granted after install in the context these
        // services run in.
        foreach (var permission in BomInventoryPermissionConfigManager.AllPermissionSystemNames)
            Assert.True(await nop.GetAsync<IPermissionService, bool>(s => s.AuthorizeAsync(permission)));
        Assert.NotNull(await nop.GetAsync<IScheduleTaskService, Nop.Core.Domain.ScheduleTasks.ScheduleTask>(s => s.GetTaskByTypeAsync(TaskType)));
    }

    [Fact]
    public async Task Update_AddsDeductionModeToOldRecipeTable_AndSeedsStringsAgain()
    {
        await using var nop = await TestNop.CreateAsync();
        // Reads the Version from the NopMigration attribute of both migrations and joins them with
        // commas for the SQL IN list below.
        var versions = string.Join(",", new[] { typeof(Data.Migrations.Migration_0002_Resources), typeof(Data.Migrations.Migration_0003_AddDeductionMode) }
            .Select(t => t.GetCustomAttributes(typeof(Nop.Data.Migrations.NopMigrationAttribute), false).Cast<Nop.Data.Migrations.NopMigrationAttribute>().Single().Version));
        // Rewinds to an older install: drops the column, inserts a recipe row that has no mode,
        // forgets the two migrations so the migrator runs them again, deletes every string and
        // sets an older installed version.
        await nop.ScalarAsync($"""
            ALTER TABLE "LSBI_ProductRecipe" DROP COLUMN "DeductionModeId";
            INSERT INTO "LSBI_ProductRecipe" ("FinishedProductId", "Active", "StoreId", "CreatedOnUtc", "UpdatedOnUtc") VALUES (5, true, 0, now(), now());
            DELETE FROM "VersionInfo" WHERE "Version" IN ({versions});
            DELETE FROM "LocaleStringResource";
            UPDATE "InstalledPlugin" SET "Version" = '0.9.0';
            """);

        await nop.RunAsync<PluginLifecycle>(lifecycle => lifecycle.UpdateAsync(nop.Descriptor));

        // The row inserted before the column existed receives 10, the value the page tests show
        // for Assemble on sale.
        Assert.Equal(10, await nop.ScalarAsync("SELECT \"DeductionModeId\" FROM \"LSBI_ProductRecipe\""));
        // The whole table was emptied, so this count covers every string and shows that all of
        // them were seeded again in both languages.
        Assert.Equal((long)BomInventoryLocaleResources.Resources.Count * 2, await nop.ScalarAsync("SELECT count(*) FROM \"LocaleStringResource\""));
        Assert.Equal("Configuración", await nop.GetAsync<ILocalizationService, string>(s => s.GetResourceAsync("Plugins.Misc.BomInventory.Menu.Configuration", 2)));
        // The installed version is raised to the descriptor's version.
        Assert.Equal(nop.Descriptor.Version, await nop.ScalarAsync("SELECT \"Version\" FROM \"InstalledPlugin\""));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Uninstall_RemovesPluginData_AndDropsTablesOnlyWhenAsked(bool deleteData)
    {
        await using var nop = await TestNop.CreateAsync();
        // Saved before uninstalling so the lifecycle sees this case's DeleteDataOnUninstall
        // choice.
        await nop.RunAsync<ISettingService>(s => s.SaveSettingAsync(new BomInventorySettings { Enabled = true, DeleteDataOnUninstall = deleteData }));

        await nop.RunAsync<PluginLifecycle>(lifecycle => lifecycle.UninstallAsync(nop.Descriptor));

        // Setting names are stored in lowercase, prefixed with the settings class name.
        Assert.Equal(0L, await nop.ScalarAsync("SELECT count(*) FROM \"Setting\" WHERE \"Name\" LIKE 'bominventorysettings.%'"));
        Assert.DoesNotContain("Misc.BomInventory", (await nop.GetAsync<ISettingService, WidgetSettings>(s => s.LoadSettingAsync<WidgetSettings>())).ActiveWidgetSystemNames);
        Assert.Equal(0L, await nop.ScalarAsync("SELECT count(*) FROM \"LocaleStringResource\" WHERE \"ResourceName\" LIKE 'Plugins.Misc.BomInventory.%'"));
        // The whole PermissionRecord table is counted, not just the plugin's rows.
        Assert.Equal(0L, await nop.ScalarAsync("SELECT count(*) FROM \"PermissionRecord\""));
        Assert.Null(await nop.GetAsync<IScheduleTaskService, Nop.Core.Domain.ScheduleTasks.ScheduleTask>(s => s.GetTaskByTypeAsync(TaskType)));
        // The two LSBI_ tables remain unless DeleteDataOnUninstall was set.
        Assert.Equal(deleteData ? 0L : 2L, await nop.ScalarAsync("SELECT count(*) FROM information_schema.tables WHERE table_name LIKE 'LSBI_%'"));
        // ExecuteScalarAsync gives null when the query returns no row, so the InstalledPlugin row
        // is gone.
        Assert.Null(await nop.ScalarAsync("SELECT \"Version\" FROM \"InstalledPlugin\""));
    }
}
