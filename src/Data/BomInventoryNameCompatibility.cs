/*
 * Maps the two plugin entities to prefixed table names for the data layer and migrations; column
 * names stay unchanged because ColumnName is empty.
 */
using Nop.Data.Mapping;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Data
{
    public class BomInventoryNameCompatibility : INameCompatibility
    {
        public Dictionary<Type, string> TableNames => new()
        {
            [typeof(ProductRecipe)] = "LSBI_ProductRecipe",
            [typeof(RecipeComponent)] = "LSBI_RecipeComponent"
        };

        public Dictionary<(Type, string), string> ColumnName => new();
    }
}
