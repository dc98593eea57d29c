/*
 * Declares the plugin's three permissions under one category, each granted by default to the
 * administrators role only. The constants are the system names that other code checks, such as the
 * menu consumer when gating its items.
 */
using Nop.Core.Domain.Customers;
using Nop.Services.Security;

namespace Nop.Plugin.Misc.BomInventory.Infrastructure
{
    public class BomInventoryPermissionConfigManager : IPermissionConfigManager
    {
        public const string CATEGORY = "BomInventory";
        public const string MANAGE_RECIPES = "Misc.BomInventory.ManageRecipes";
        public const string RUN_PRODUCTION = "Misc.BomInventory.RunProduction";
        public const string CONFIGURATION = "Misc.BomInventory.Configuration";

        public IList<PermissionConfig> AllConfigs => new List<PermissionConfig>
        {
            new PermissionConfig("BOM Inventory. Manage recipes", MANAGE_RECIPES, CATEGORY, new [] { NopCustomerDefaults.AdministratorsRoleName }),
            new PermissionConfig("BOM Inventory. Run production orders", RUN_PRODUCTION, CATEGORY, new [] { NopCustomerDefaults.AdministratorsRoleName }),
            new PermissionConfig("BOM Inventory. Manage the configuration", CONFIGURATION, CATEGORY, new [] { NopCustomerDefaults.AdministratorsRoleName })
        };

        /// <summary>
        /// The same three system names as AllConfigs, as a plain list; a new permission has to be
        /// added to both lists to keep them in step.
        /// </summary>
        public static IReadOnlyList<string> AllPermissionSystemNames => new[]
        {
            MANAGE_RECIPES,
            RUN_PRODUCTION,
            CONFIGURATION
        };
    }
}
