/*
 * Carries one recipe for the admin edit form: the finished product, deduction mode, active flag
 * and notes as editable fields, plus its component list and the computed quantity and cost
 * figures.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes;

public record RecipeModel : BaseNopEntityModel
{
    [NopResourceDisplayName("Plugins.Misc.BomInventory.Edit.FinishedProduct")]
    public int FinishedProductId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.BomInventory.Edit.DeductionMode")]
    public int DeductionModeId { get; set; }

    /// <summary>
    /// Starts empty rather than null, so the mode choices must be filled in before the form can
    /// list any.
    /// </summary>
    public IList<SelectListItem> AvailableDeductionModes { get; set; } = new List<SelectListItem>();

    public string FinishedProductName { get; set; }

    public string FinishedProductSku { get; set; }

    [NopResourceDisplayName("Plugins.Misc.BomInventory.Edit.Active")]
    public bool Active { get; set; }

    [NopResourceDisplayName("Plugins.Misc.BomInventory.Edit.Notes")]
    public string? Notes { get; set; }

    /// <summary>
    /// Starts as an empty collection, so code that reads it finds zero components instead of null.
    /// </summary>
    public IList<RecipeComponentModel> Components { get; set; } = [];

    public int ProducibleQuantity { get; set; }
    public decimal RollupCost { get; set; }
    public decimal FinishedProductCost { get; set; }
    public bool FinishedProductTracksOwnStock { get; set; }
    public DateTime? CreatedOnUtc { get; set; }
    public DateTime? UpdatedOnUtc { get; set; }
}
