/*
 * Defines the RecipeComponent table columns, tying each row to its parent recipe through a foreign
 * key.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Data.Mapping.Builders;

public class RecipeComponentBuilder : NopEntityBuilder<RecipeComponent>
{
    #region Methods

    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Deleting a ProductRecipe cascades to its component rows. Precision: Quantity (18,4)
        // keeps four decimals, WastePercent (5,2) allows up to 999.99, and RemainderAccumulator
        // (18,6) keeps six decimals.
        table
            .WithColumn(nameof(RecipeComponent.ProductRecipeId)).AsInt32().NotNullable()
                .ForeignKey<ProductRecipe>(onDelete: Rule.Cascade)
            .WithColumn(nameof(RecipeComponent.ComponentProductId)).AsInt32().NotNullable()
            .WithColumn(nameof(RecipeComponent.Quantity)).AsDecimal(18, 4)
            .WithColumn(nameof(RecipeComponent.WastePercent)).AsDecimal(5, 2)
            .WithColumn(nameof(RecipeComponent.RemainderAccumulator)).AsDecimal(18, 6)
            .WithColumn(nameof(RecipeComponent.DisplayOrder)).AsInt32();
    }

    #endregion
}
