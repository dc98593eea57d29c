/*
 * Holds one recipe header per finished product and store, with notes, an active flag and UTC
 * timestamps; the deduction mode is stored as an int column and read or written through a typed
 * enum wrapper.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.BomInventory.Domain
{
    public class ProductRecipe : BaseEntity
    {
        public int FinishedProductId { get; set; }
        public bool Active { get; set; }
        public int StoreId { get; set; }
        public int DeductionModeId { get; set; }
        public string Notes { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }

        public RecipeDeductionMode DeductionMode
        {
            get => (RecipeDeductionMode)DeductionModeId;
            set => DeductionModeId = (int)value;
        }
    }
}
