/*
 * Installs, updates and uninstalls the plugin and shows one admin widget. Install runs the schema
 * migrations, saves default settings, activates the widget, seeds English and Spanish locale
 * strings, registers permissions and adds or removes the heartbeat schedule task. Update repeats
 * only the repeatable steps, so each helper checks current state before it writes and is safe to
 * call more than once. Uninstall reads the settings first, because DeleteDataOnUninstall decides
 * whether the tables are dropped, and then removes settings, widget activation, locale strings,
 * permissions and the task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LinqToDB;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.BomInventory.Domain;
using Nop.Plugin.Misc.BomInventory.Infrastructure;
using Nop.Plugin.Misc.BomInventory.Licensing;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Plugin.Misc.BomInventory;

public class BomInventoryPlugin(
    ILanguageService languageService,
    ILocalizationService localizationService,
    IMigrationManager migrationManager,
    INopDataProvider dataProvider,
    IPermissionService permissionService,
    IScheduleTaskService scheduleTaskService,
    ISettingService settingService,
    IWebHelper webHelper) : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    /// <summary>
    /// This must match the entry in WidgetSettings.ActiveWidgetSystemNames exactly, because install
    /// adds this string and uninstall removes it by equality.
    /// </summary>
    private const string WidgetSystemName = "Misc.BomInventory";

    private async Task SeedLocaleResourcesAsync()
    {
        // English text is written with no language id. The Spanish overrides below are written
        // only when a matching language exists.
        await localizationService.AddOrUpdateLocaleResourceAsync(BomInventoryLocaleResources.Resources.ToDictionary(
            entry => entry.Key,
            entry => entry.Value.English));

        // The true argument also includes hidden languages. The first language whose SEO code is
        // "mx" or "es" is used.
        var spanishLanguage = (await languageService.GetAllLanguagesAsync(true))
            .FirstOrDefault(l => l.UniqueSeoCode is "mx" or "es");

        // Zero means no Spanish language was found, and the Spanish pass is skipped.
        var spanishLanguageId = spanishLanguage?.Id ?? 0;

        if (spanishLanguageId != 0)
        {
            await localizationService.AddOrUpdateLocaleResourceAsync(
                BomInventoryLocaleResources.Resources.ToDictionary(entry => entry.Key, entry => entry.Value.Spanish),
                spanishLanguageId);
        }
    }

    private async Task EnsureWidgetRegisteredAsync()
    {
        var widgetSettings = await settingService.LoadSettingAsync<WidgetSettings>();

        // Returning early keeps the name from being added twice when install and later updates
        // both call this.
        if (widgetSettings.ActiveWidgetSystemNames.Contains(WidgetSystemName))
            return;

        widgetSettings.ActiveWidgetSystemNames.Add(WidgetSystemName);
        await settingService.SaveSettingAsync(widgetSettings);
    }

    private async Task EnsureHeartbeatScheduleTaskAsync()
    {
        var existing = await scheduleTaskService.GetTaskByTypeAsync(BomInventoryDefaults.HeartbeatTaskType);

        // With enforcement off, any existing heartbeat task is deleted, so installs that were set
        // up under enforcement stop running it.
        if (!BomInventoryLicenseDefaults.EnforcementOn)
        {
            if (existing is not null)
                await scheduleTaskService.DeleteTaskAsync(existing);

            return;
        }

        // At most one task per type: it is inserted only when none exists, with StopOnError false
        // so a failing run does not disable it.
        if (existing is not null)
            return;

        await scheduleTaskService.InsertTaskAsync(new ScheduleTask
        {
            Enabled = true,
            StopOnError = false,
            LastEnabledUtc = DateTime.UtcNow,
            Name = BomInventoryDefaults.HeartbeatTaskName,
            Type = BomInventoryDefaults.HeartbeatTaskType,
            Seconds = BomInventoryDefaults.HeartbeatTaskPeriodSeconds
        });
    }

    private async Task DropTablesAsync()
    {
        // Components, which refer to recipes by ProductRecipeId, are dropped before the recipe
        // table they point to.
        await DropTableIfExistsAsync<RecipeComponent>();
        await DropTableIfExistsAsync<ProductRecipe>();
    }

    private async Task DropTableIfExistsAsync<TEntity>() where TEntity : BaseEntity
    {
        // The pattern check skips the drop when the provider does not return an ITable for the
        // entity.
        if (dataProvider.GetTable<TEntity>() is ITable<TEntity> table)
            await table.DropAsync();
    }

    public override string GetConfigurationPageUrl()
    {
        // The store location is used as the base, so the URL follows the current host.
        return webHelper.GetStoreLocation() + "Admin/BomInventoryConfiguration/Configure";
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // Only one zone is returned, the admin product details block.
        return Task.FromResult<IList<string>>(new List<string> { AdminWidgetZones.ProductDetailsBlock });
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // The zone argument is ignored, and the same view component serves every zone.
        return typeof(Components.RecipeProductPanelViewComponent);
    }

    /// <summary>
    /// True keeps this widget out of the admin widget list, so merchants do not toggle it there.
    /// </summary>
    public bool HideInWidgetList => true;

    public override async Task InstallAsync()
    {
        migrationManager.ApplyUpMigrations(
            typeof(Data.Migrations.Migration_0001_Schema).Assembly,
            MigrationProcessType.Installation,
            false);

        // Defaults are the plugin enabled, plugin data kept on uninstall, and no license key.
        await settingService.SaveSettingAsync(new BomInventorySettings
        {
            Enabled = true,
            DeleteDataOnUninstall = false,
            LicenseKey = string.Empty
        });

        // The plugin drives off Admin product page rendering, so its
        // widget zone needs to be activated by default at install time
        // rather than handed off to the merchant manually.
        await EnsureWidgetRegisteredAsync();

        await SeedLocaleResourcesAsync();
        await permissionService.InsertPermissionsAsync();
        await EnsureHeartbeatScheduleTaskAsync();

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await SeedLocaleResourcesAsync();
        await permissionService.InsertPermissionsAsync();
        // Backfills existing installs that pre-date widget registration.
        await EnsureWidgetRegisteredAsync();
        // Adds or removes the license-validation task depending on whether
        // license enforcement is on.
        await EnsureHeartbeatScheduleTaskAsync();
        // The setting cache is cleared so the settings written above are read fresh.
        await settingService.ClearCacheAsync();

        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        // The settings are read before they are deleted, because the delete-data flag is needed
        // first.
        var settings = await settingService.LoadSettingAsync<BomInventorySettings>();

        if (settings.DeleteDataOnUninstall)
            await DropTablesAsync();

        await settingService.DeleteSettingAsync<BomInventorySettings>();

        var widgetSettings = await settingService.LoadSettingAsync<WidgetSettings>();
        if (widgetSettings.ActiveWidgetSystemNames.Contains(WidgetSystemName))
        {
            widgetSettings.ActiveWidgetSystemNames.Remove(WidgetSystemName);
            await settingService.SaveSettingAsync(widgetSettings);
        }

        // Two prefixes are removed: the plugin's own locale keys and the permission display names.
        await localizationService.DeleteLocaleResourcesAsync(BomInventoryDefaults.LocalePrefix);
        await localizationService.DeleteLocaleResourcesAsync("Security.Permission.Misc.BomInventory");

        foreach (var systemName in BomInventoryPermissionConfigManager.AllPermissionSystemNames)
            await permissionService.DeletePermissionAsync(systemName);

        // The heartbeat task is removed whatever the enforcement state is.
        var heartbeatTask = await scheduleTaskService.GetTaskByTypeAsync(BomInventoryDefaults.HeartbeatTaskType);
        if (heartbeatTask is not null)
            await scheduleTaskService.DeleteTaskAsync(heartbeatTask);

        await base.UninstallAsync();
    }
}
