/*
 * Serves the plugin's admin configuration page, with one GET action that builds the page and two
 * POST actions that save either the general switches or the license key. The GET action reads
 * stored settings, checks which product service dependency injection resolved, and calls
 * PopulateLicenseStatusAsync to copy license status and per-store trial usage onto the model. Both
 * POST actions finish by calling the GET action, so the page is always rebuilt from freshly loaded
 * settings and status. Saving a key clears the settings cache, then clears the license cache both
 * before and after a heartbeat, so the notification reflects the new key.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Configuration;
using Nop.Plugin.Misc.BomInventory.Licensing;
using Nop.Plugin.Misc.BomInventory.Services;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Controllers;

[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
[AuthorizeAdmin(false)]
public class BomInventoryConfigurationController : BasePluginController
{
    #region Fields

    private readonly IBomInventoryLicenseService _licenseService;
    private readonly ILicenseHeartbeatService _heartbeatService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IProductService _productService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    #endregion

    #region Ctor

    public BomInventoryConfigurationController(
        IBomInventoryLicenseService licenseService,
        ILicenseHeartbeatService heartbeatService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IProductService productService,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _licenseService = licenseService;
        _heartbeatService = heartbeatService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _productService = productService;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Sets only the license and trial properties of the model; callers fill every other field
    /// themselves.
    /// </summary>
    private async Task PopulateLicenseStatusAsync(ConfigurationModel model)
    {
        BomInventorySettings settings = await _settingService.LoadSettingAsync<BomInventorySettings>();

        model.LicenseKey = settings.LicenseKey;

        BomInventoryLicenseStatus status = await _licenseService.GetStatusAsync();
        // Needs both a signed license and validity, so a status that is valid without a signed
        // license is not shown as activated.
        model.LicenseActivated = status.HasSignedLicense && status.IsValid;
        model.LicenseInGracePeriod = status.IsInGracePeriod;
        model.LicenseIsExpired = status.IsExpired;
        model.LicenseIsDevelopmentHost = status.IsDevelopmentHost;
        model.LicenseEnforcementActive = status.IsEnforcementEnabled;
        model.LicenseHasSignedLicense = status.HasSignedLicense;
        model.LicenseCurrentHost = status.CurrentHost;
        model.LicensedTo = status.LicensedTo;
        // The property pattern rejects null as well as an empty list; for example ["a.com",
        // "b.com"] becomes "a.com, b.com".
        model.LicensedDomainsText = status.LicensedDomains is { Count: > 0 }
            ? string.Join(", ", status.LicensedDomains)
            : string.Empty;
        model.LicenseExpiresAtUtc = status.ExpiresAtUtc;
        model.LicenseIsPerpetual = status.IsPerpetual;
        model.OnlineStatus = status.OnlineStatus;
        model.OnlineObservation = status.IsOnlineObservation;

        // Trial usage is counted for the store scope currently selected in the admin.
        int storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        (int used, int quota) = await _licenseService.GetTrialUsageAsync(storeId);

        // Trial mode means enforcement is on, there is no valid license and the host is not a
        // development host; RecipeModelFactory computes the same formula for the recipe list, so
        // keep the two in step.
        model.IsTrial = status.IsEnforcementEnabled && !status.IsValid && !status.IsDevelopmentHost;
        model.TrialUsed = used;
        model.TrialQuota = quota;

        // mirror the state machine so the card explains why evaluation is locked
        string statusKey;
        // The first matching branch wins, so order matters: an expired signed license shows
        // Expired, not WrongDomain, because IsExpired is tested first; a signed license reaching
        // WrongDomain is neither activated nor expired.
        if (model.LicenseActivated)
        {
            statusKey = null;
        }
        else if (status.IsDevelopmentHost)
        {
            statusKey = "Plugins.Misc.BomInventory.License.Status.Development";
        }
        else if (!status.IsEnforcementEnabled)
        {
            statusKey = "Plugins.Misc.BomInventory.License.Status.EnforcementOff";
        }
        else if (status.IsExpired)
        {
            statusKey = "Plugins.Misc.BomInventory.License.Status.Expired";
        }
        else if (status.HasSignedLicense)
        {
            statusKey = "Plugins.Misc.BomInventory.License.Status.WrongDomain";
        }
        else
        {
            statusKey = "Plugins.Misc.BomInventory.License.Status.TrialMode";
        }

        // The resource text gets the current host as {0}; an activated license leaves the text
        // empty.
        model.LicenseStatusText = statusKey == null
            ? string.Empty
            : string.Format(await _localizationService.GetResourceAsync(statusKey), status.CurrentHost);
    }

    #endregion

    #region Methods

    [CheckPermission("Misc.BomInventory.Configuration")]
    public virtual async Task<IActionResult> Configure()
    {
        BomInventorySettings settings = await _settingService.LoadSettingAsync<BomInventorySettings>();

        // HookActive is true only when the injected IProductService is RecipeAwareProductService;
        // the resolved type name is shown so an admin can see which implementation was used
        // instead.
        var model = new ConfigurationModel
        {
            Enabled = settings.Enabled,
            DeleteDataOnUninstall = settings.DeleteDataOnUninstall,
            HookActive = _productService is RecipeAwareProductService,
            ResolvedProductServiceType = _productService.GetType().Name
        };

        await PopulateLicenseStatusAsync(model);

        return View(BomInventoryDefaults.AdminView("BomInventoryConfiguration", "Configure"), model);
    }

    [HttpPost]
    [CheckPermission("Misc.BomInventory.Configuration")]
    public virtual async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // An invalid post re-renders from stored settings, so the posted values are not echoed
        // back.
        if (!ModelState.IsValid)
        {
            return await Configure();
        }

        BomInventorySettings settings = await _settingService.LoadSettingAsync<BomInventorySettings>();

        settings.Enabled = model.Enabled;
        settings.DeleteDataOnUninstall = model.DeleteDataOnUninstall;

        // Both values are saved for store 0 without per-call cache clearing; the cache is cleared
        // once after both writes.
        await _settingService.SaveSettingAsync(settings, x => x.Enabled, 0, false);
        await _settingService.SaveSettingAsync(settings, x => x.DeleteDataOnUninstall, 0, false);
        await _settingService.ClearCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return await Configure();
    }

    [HttpPost]
    [CheckPermission("Misc.BomInventory.Configuration")]
    public virtual async Task<IActionResult> SaveLicense(LicenseInputModel model)
    {
        BomInventorySettings settings = await _settingService.LoadSettingAsync<BomInventorySettings>();

        // A null key becomes empty and whitespace is trimmed, so blank input clears the stored
        // key.
        settings.LicenseKey = (model.LicenseKey ?? string.Empty).Trim();

        await _settingService.SaveSettingAsync(settings, x => x.LicenseKey, 0, false);
        await _settingService.ClearCacheAsync();

        // evaluate immediately: a rejected key must surface now, not only at the next online call
        _licenseService.InvalidateCache();

        // report to the license server; the refetch reflects any server-side change
        await _heartbeatService.SendAsync();
        // Drops any status cached while the heartbeat ran, so the next call re-evaluates against
        // the server's answer.
        _licenseService.InvalidateCache();

        BomInventoryLicenseStatus status = await _licenseService.GetStatusAsync();

        // Success when enforcement is off or the license is valid; a warning when a signed license
        // is not valid; an error when a non-blank key produced no valid license.
        if (!status.IsEnforcementEnabled || status.IsValid)
        {
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.License.Saved.Success"));
        }
        else if (status.HasSignedLicense)
        {
            // valid signature, rejected for this host
            _notificationService.WarningNotification(await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.License.Saved.NotApplicable"));
        }
        else if (!string.IsNullOrWhiteSpace(settings.LicenseKey))
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.License.Saved.Invalid"));
        }
        else
        {
            // Reached only with a blank key, so the key was cleared and nothing was rejected.
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.License.Saved.Success"));
        }

        return await Configure();
    }

    #endregion
}
