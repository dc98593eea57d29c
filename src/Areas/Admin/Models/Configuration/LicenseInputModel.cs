using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Configuration;

/// <summary>
/// Represents the license key input submitted from the plugin configuration page.
/// </summary>
public record LicenseInputModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the license key.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.BomInventory.License.Fields.LicenseKey")]
    public string LicenseKey { get; set; }

    #endregion
}
