/*
 * Checks a submitted recipe before use: it needs a finished product, and each component row is
 * checked on its own, with every error message taken from localized resources.
 */
using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes;

/// <summary>
/// Represents a <see cref="RecipeModel"/> validator.
/// </summary>
public class RecipeValidator : BaseNopValidator<RecipeModel>
{
    public RecipeValidator(ILocalizationService localizationService)
    {
        // Zero fails, so a model left with the default id of 0 is rejected.
        RuleFor(model => model.FinishedProductId)
            .GreaterThan(0)
            .WithMessageAwait(
                localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Validation.FinishedProductRequired"));

        // Rules run once per element, so an empty component list produces no errors here.
        RuleForEach(model => model.Components).ChildRules(component =>
        {
            component.RuleFor(c => c.ComponentProductId)
                .GreaterThan(0)
                .WithMessageAwait(
                    localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Validation.ComponentRequired"));

            component.RuleFor(c => c.Quantity)
                .GreaterThan(0)
                .WithMessageAwait(
                    localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Validation.QuantityPositive"));

            // Both ends are allowed, so 0 and 100 pass while -1 or 100.5 fail.
            component.RuleFor(c => c.WastePercent)
                .InclusiveBetween(0, 100)
                .WithMessageAwait(
                    localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Validation.WasteRange"));
        });
    }
}
