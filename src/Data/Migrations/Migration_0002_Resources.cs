/*
 * Writes the plugin's locale string resources for every language in the database, taking the
 * Spanish or English text from BomInventoryLocaleResources per language. For each language and
 * resource it looks up an existing row with the same name, ignoring case, and language id, deletes
 * it if found, then inserts the new value, so a rerun replaces entries instead of duplicating
 * them.
 */
using System.Linq;
using FluentMigrator;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Core.Domain.Localization;

namespace Nop.Plugin.Misc.BomInventory.Data.Migrations
{
    [NopMigration("2026/07/21 09:30:00", "Nop.Plugin.Misc.BomInventory locale resources (en-US base and es-MX override)", MigrationProcessType.Update)]
    public class Migration_0002_Resources : Migration
    {
        private readonly INopDataProvider _dataProvider;

        public Migration_0002_Resources(INopDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        /// <summary>
        /// Rollback does nothing, so the inserted resources stay in place.
        /// </summary>
        public override void Down()
        {
        }

        public override void Up()
        {
            var languages = _dataProvider.GetTable<Language>().ToList();
            var resourcesTable = _dataProvider.GetTable<LocaleStringResource>();

            foreach (var language in languages)
            {
                var culture = language.LanguageCulture ?? string.Empty;
                var uniqueSeoCode = language.UniqueSeoCode ?? string.Empty;

                // A language counts as Spanish if its culture starts with es (so es-MX or es-ES)
                // or its SEO code is mx or es; a null culture or code becomes empty and fails
                // every check, giving English.
                var isSpanish = culture.StartsWith("es", System.StringComparison.OrdinalIgnoreCase) ||
                                uniqueSeoCode.Equals("mx", System.StringComparison.OrdinalIgnoreCase) ||
                                uniqueSeoCode.Equals("es", System.StringComparison.OrdinalIgnoreCase);

                foreach (var kvp in BomInventoryLocaleResources.Resources)
                {
                    var resourceName = kvp.Key;
                    var resourceValue = isSpanish ? kvp.Value.Spanish : kvp.Value.English;

                    // Use case-insensitive comparison on the SQL side via lower().
                    var existing = resourcesTable.FirstOrDefault(x => x.ResourceName.ToLower() == resourceName.ToLower() && x.LanguageId == language.Id);

                    if (existing != null)
                    {
                        // Overwrite with the exact target value
                        _dataProvider.DeleteEntity(existing);
                    }

                    _dataProvider.InsertEntity(new LocaleStringResource
                    {
                        ResourceName = resourceName,
                        ResourceValue = resourceValue,
                        LanguageId = language.Id
                    });
                }
            }
        }
    }
}
