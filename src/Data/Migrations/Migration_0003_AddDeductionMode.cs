/*
 * Adds a non-null DeductionModeId column to the ProductRecipe table when it lacks one, filling
 * existing rows with the AssembleOnSale mode.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Nop.Data;
using Nop.Plugin.Misc.BomInventory.Domain;
using Nop.Data.Mapping;

namespace Nop.Plugin.Misc.BomInventory.Data.Migrations;

[NopMigration("2026/07/21 09:45:00", "Nop.Plugin.Misc.BomInventory add DeductionModeId", MigrationProcessType.Update)]
public class Migration_0003_AddDeductionMode : Migration
{
    public override void Up()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(ProductRecipe));

        // Skips when the table is missing or already has the column, so a table created with the
        // full mapping is left untouched.
        if (Schema.Table(tableName).Exists() && !Schema.Table(tableName).Column("DeductionModeId").Exists())
        {
            Alter.Table(tableName)
                .AddColumn("DeductionModeId").AsInt32().NotNullable().SetExistingRowsTo((int)RecipeDeductionMode.AssembleOnSale);
        }
    }

    public override void Down()
    {
    }
}
