/*
 * Creates the plugin's schema on installation without failing on an existing database: each table,
 * column and index is made only when absent, so a re-run adds just what is missing. Tables created
 * during the run are remembered in a set, which lets the index step skip database lookups for
 * them. Up creates tables first, then upgrades columns, then adds indexes, because the later steps
 * depend on knowing which tables already existed.
 */
using FluentMigrator;
using Nop.Core;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Data.Migrations
{
    [NopMigration("2026/07/21 09:00:00", "Nop.Plugin.Misc.BomInventory schema", MigrationProcessType.Installation)]
    public class Migration_0001_Schema : Migration
    {
        /// <summary>
        /// Tables created during this Up call; consulted later to tell fresh tables from
        /// pre-existing ones.
        /// </summary>
        private readonly HashSet<Type> _createdTables = new();

        private void CreateTableIfNotExists<TEntity>() where TEntity : BaseEntity
        {
            var tableName = NameCompatibilityManager.GetTableName(typeof(TEntity));
            // An existing table is left as is and not recorded, so later steps treat it as
            // pre-existing.
            if (Schema.Table(tableName).Exists())
            {
                return;
            }

            Create.TableFor<TEntity>();
            _createdTables.Add(typeof(TEntity));
        }

        private void CreateIndexIfNotExists<TEntity>(string indexName, bool unique, params string[] columns) where TEntity : BaseEntity
        {
            var tableName = NameCompatibilityManager.GetTableName(typeof(TEntity));

            //a table created in this same migration run has no indexes yet - no need to check the database.
            //the check guards a re-run against an existing table
            if (!_createdTables.Contains(typeof(TEntity)) && (!Schema.Table(tableName).Exists() || Schema.Table(tableName).Index(indexName).Exists()))
            {
                return;
            }

            // Columns are added in argument order, so the first one leads a composite index; at
            // least one column must be passed or columns[0] throws.
            var index = Create.Index(indexName).OnTable(tableName).OnColumn(columns[0]).Ascending();
            for (var i = 1; i < columns.Length; i++)
            {
                index = index.OnColumn(columns[i]).Ascending();
            }

            if (unique)
            {
                index.WithOptions().Unique().WithOptions().NonClustered();
            }
            else
            {
                index.WithOptions().NonClustered();
            }
        }

        public override void Up()
        {
            CreateTableIfNotExists<ProductRecipe>();
            CreateTableIfNotExists<RecipeComponent>();

            //per-recipe deduction mode. The column defaults every pre-existing row to
            //AssembleOnSale (10) - zero behavior change for them
            var recipeTable = NameCompatibilityManager.GetTableName(typeof(ProductRecipe));
            // Only a table that existed before this run can lack the column; a table just created
            // by TableFor already has it from the entity's properties.
            if (!_createdTables.Contains(typeof(ProductRecipe)) && Schema.Table(recipeTable).Exists() &&
                !Schema.Table(recipeTable).Column("DeductionModeId").Exists())
            {
                Alter.Table(recipeTable).AddColumn("DeductionModeId").AsInt32().NotNullable()
                    .SetExistingRowsTo((int)RecipeDeductionMode.AssembleOnSale);
            }

            // Unique over the pair (FinishedProductId, StoreId), so a finished product has at most
            // one recipe per store.
            CreateIndexIfNotExists<ProductRecipe>("IX_LSBI_ProductRecipe_Finished_Store", true, nameof(ProductRecipe.FinishedProductId), nameof(ProductRecipe.StoreId));
            CreateIndexIfNotExists<RecipeComponent>("IX_LSBI_RecipeComponent_Recipe", false, nameof(RecipeComponent.ProductRecipeId));
            CreateIndexIfNotExists<RecipeComponent>("IX_LSBI_RecipeComponent_Component", false, nameof(RecipeComponent.ComponentProductId));
        }

        public override void Down()
        {
            //intentionally empty
        }
    }
}
