/*
 * One component line of a recipe: linked to its ProductRecipe by ProductRecipeId, naming a
 * component product with a decimal quantity and waste percent.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.BomInventory.Domain
{
    public class RecipeComponent : BaseEntity
    {
        public int ProductRecipeId { get; set; }
        public int ComponentProductId { get; set; }
        public decimal Quantity { get; set; }
        public decimal WastePercent { get; set; }
        public decimal RemainderAccumulator { get; set; }
        public int DisplayOrder { get; set; }
    }
}
