/*
 * Admin row model for one recipe component, pairing fields with localized labels (component
 * product, quantity, waste percent, display order) with extra data such as product name, SKU,
 * current stock, unit cost and missing or low-stock flags.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes
{
    public record RecipeComponentModel : BaseNopEntityModel
    {
        [NopResourceDisplayName("Plugins.Misc.BomInventory.Edit.Component.Product")]
        public int ComponentProductId { get; set; }

        public string? ComponentProductName { get; set; }

        public string? ComponentSku { get; set; }

        [NopResourceDisplayName("Plugins.Misc.BomInventory.Edit.Component.Quantity")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// The table mapping stores this as decimal(5,2), so it keeps two decimals and at most
        /// 999.99.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.BomInventory.Edit.Component.WastePercent")]
        public decimal WastePercent { get; set; }

        public int CurrentStock { get; set; }

        public decimal UnitCost { get; set; }

        public bool IsMissing { get; set; }

        public bool IsLowStock { get; set; }

        [NopResourceDisplayName("Plugins.Misc.BomInventory.Edit.Component.DisplayOrder")]
        public int DisplayOrder { get; set; }
    }
}
