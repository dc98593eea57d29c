/*
 * Describes one row of the recipe grid, pairing a finished product's identity with the recipe's
 * status and its computed stock and cost figures, and wraps these rows in a paged list.
 */
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes;

public record RecipeListModel : BaseNopModel
{
    public record RecipeRow : BaseNopEntityModel
    {
        public int FinishedProductId { get; set; }
        public string FinishedProductName { get; set; }
        public string FinishedProductSku { get; set; }
        public bool Active { get; set; }
        public int DeductionModeId { get; set; }
        public int ComponentCount { get; set; }
        public int ProducibleQuantity { get; set; }
        public decimal RollupCost { get; set; }
        public bool HasMissingComponent { get; set; }
        /// <summary>
        /// Held as text rather than a date, so it is formatted before the row is filled.
        /// </summary>
        public string UpdatedOn { get; set; }
    }
}

public record RecipeGridModel : BasePagedListModel<RecipeListModel.RecipeRow>;
