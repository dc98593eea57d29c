using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Configuration;

/// <summary>
/// Represents the BOM + Inventory configuration page model.
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets whether the plugin is enabled.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.BomInventory.Configure.Enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets whether stored BOM + Inventory data is removed when the plugin is uninstalled.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.BomInventory.Configure.DeleteDataOnUninstall")]
    public bool DeleteDataOnUninstall { get; set; }

    /// <summary>
    /// Gets or sets whether the component-consumption hook could be wired up.
    /// </summary>
    public bool HookActive { get; set; }

    /// <summary>
    /// Gets or sets the resolved name of the product service type.
    /// </summary>
    public string ResolvedProductServiceType { get; set; }

    #endregion

    #region License

    /// <summary>
    /// Gets or sets the license key.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.BomInventory.License.Fields.LicenseKey")]
    public string LicenseKey { get; set; }

    /// <summary>
    /// Gets or sets whether a license was accepted.
    /// </summary>
    public bool LicenseActivated { get; set; }

    /// <summary>
    /// Gets or sets whether a previously activated license is in its grace period.
    /// </summary>
    public bool LicenseInGracePeriod { get; set; }

    /// <summary>
    /// Gets or sets whether the license has expired.
    /// </summary>
    public bool LicenseIsExpired { get; set; }

    /// <summary>
    /// Gets or sets whether the store host was recognized as a local/development host.
    /// </summary>
    public bool LicenseIsDevelopmentHost { get; set; }

    /// <summary>
    /// Gets or sets whether domain licensing is currently enforced.
    /// </summary>
    public bool LicenseEnforcementActive { get; set; }

    /// <summary>
    /// Gets or sets whether a signed license is currently active.
    /// </summary>
    public bool LicenseHasSignedLicense { get; set; }

    /// <summary>
    /// Gets or sets the resolved current store host.
    /// </summary>
    public string LicenseCurrentHost { get; set; }

    /// <summary>
    /// Gets or sets the licensee shown on the license.
    /// </summary>
    public string LicensedTo { get; set; }

    /// <summary>
    /// Gets or sets the licensed domains as display text.
    /// </summary>
    public string LicensedDomainsText { get; set; }

    /// <summary>
    /// Gets or sets the license expiry in UTC.
    /// </summary>
    public DateTime? LicenseExpiresAtUtc { get; set; }

    /// <summary>
    /// Gets or sets whether the current license has no expiry.
    /// </summary>
    public bool LicenseIsPerpetual { get; set; }

    /// <summary>
    /// Gets or sets the license status text.
    /// </summary>
    public string LicenseStatusText { get; set; }

    #endregion

    #region Online presence

    /// <summary>
    /// Gets or sets the online status text.
    /// </summary>
    public string OnlineStatus { get; set; }

    /// <summary>
    /// Gets or sets whether online observation is active.
    /// </summary>
    public bool OnlineObservation { get; set; }

    #endregion

    #region Trial

    /// <summary>
    /// Gets or sets whether this is a trial installation.
    /// </summary>
    public bool IsTrial { get; set; }

    /// <summary>
    /// Gets or sets the trial usage counter as used recipes.
    /// </summary>
    public int TrialUsed { get; set; }

    /// <summary>
    /// Gets or sets the trial quota as allowed recipes.
    /// </summary>
    public int TrialQuota { get; set; }

    #endregion
}
