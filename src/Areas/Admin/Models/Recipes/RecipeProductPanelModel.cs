using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes;

/// <summary>
/// One product's recipe summary for the product form's BoM Recipe panel: whether a recipe exists, its key fields,
/// and the same read-only computed columns the list grid shows.
/// </summary>
public record RecipeProductPanelModel : BaseNopModel
{
    public int ProductId { get; set; }
    public bool HasRecipe { get; set; }
    /// <summary>
    /// A plain int, not nullable, so HasRecipe is the field that tells whether a recipe exists.
    /// </summary>
    public int RecipeId { get; set; }
    public bool Active { get; set; }
    public int DeductionModeId { get; set; }
    public int ComponentCount { get; set; }
    public int ProducibleQuantity { get; set; }
    public decimal RollupCost { get; set; }
    public decimal FinishedProductCost { get; set; }
    /// <summary>
    /// A count, unlike RecipeRow's single HasMissingComponent flag.
    /// </summary>
    public int MissingComponentCount { get; set; }
    public int LowStockComponentCount { get; set; }
    public bool TracksOwnStockNote { get; set; }
}
