/*
 * Defines the ProductRecipe table columns used when the plugin schema is created.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Data.Mapping.Builders;

public class ProductRecipeBuilder : NopEntityBuilder<ProductRecipe>
{
    #region Methods

    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Only Notes is declared nullable, capped at 500 characters; FinishedProductId,
        // DeductionModeId and StoreId are declared non-null, while Active and both UTC timestamps
        // carry no explicit nullability.
        table
            .WithColumn(nameof(ProductRecipe.FinishedProductId)).AsInt32().NotNullable()
            .WithColumn(nameof(ProductRecipe.Active)).AsBoolean()
            .WithColumn(nameof(ProductRecipe.DeductionModeId)).AsInt32().NotNullable()
            .WithColumn(nameof(ProductRecipe.StoreId)).AsInt32().NotNullable()
            .WithColumn(nameof(ProductRecipe.Notes)).AsString(500).Nullable()
            .WithColumn(nameof(ProductRecipe.CreatedOnUtc)).AsDateTime2()
            .WithColumn(nameof(ProductRecipe.UpdatedOnUtc)).AsDateTime2();
    }

    #endregion
}
