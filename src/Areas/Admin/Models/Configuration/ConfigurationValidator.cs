using FluentValidation;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Configuration;

/// <summary>
/// Represents a <see cref="ConfigurationModel"/> validator.
/// </summary>
public class ConfigurationValidator : BaseNopValidator<ConfigurationModel>
{
    #region Ctor

    /// <summary>
    /// Declares no rules, so no field is checked here.
    /// </summary>
    public ConfigurationValidator()
    {
    }

    #endregion
}
