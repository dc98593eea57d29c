/*
 * Carries a production request for one recipe: the recipe id, a localized-label quantity to
 * produce, and a MaxProducible count.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes
{
    public record ProductionModel : BaseNopModel
    {
        public int RecipeId { get; set; }

        [NopResourceDisplayName("Plugins.Misc.BomInventory.Production.Quantity")]
        public int Quantity { get; set; }

        public int MaxProducible { get; set; }
    }
}
