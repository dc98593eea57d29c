/*
 * Adds the plugin's admin menu when the admin menu is built: a root node with two children, the
 * recipe list and the configuration page, each gated by one plugin permission. Nothing is added if
 * the plugin cannot be loaded by its system name. Titles come from localization resources under
 * the plugin's resource prefix.
 */
using Nop.Plugin.Misc.BomInventory.Licensing;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Nop.Plugin.Misc.BomInventory.Infrastructure
{
    public class BomInventoryMenuEventConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;
        private readonly IPluginManager<IPlugin> _pluginManager;

        public BomInventoryMenuEventConsumer(ILocalizationService localizationService, IPluginManager<IPlugin> pluginManager)
        {
            _localizationService = localizationService;
            _pluginManager = pluginManager;
        }

        /// <summary>
        /// Builds one child node; the suffix keeps its system name unique under the plugin prefix,
        /// and the event turns controller and action into the admin URL.
        /// </summary>
        private async Task<AdminMenuItem> BuildChildAsync(AdminMenuCreatedEvent eventMessage, string systemNameSuffix, string resourceKey, string controller, string action, string permission, string iconClass)
        {
            return new AdminMenuItem
            {
                SystemName = "Misc.BomInventory.Menu." + systemNameSuffix,
                Title = await _localizationService.GetResourceAsync(resourceKey),
                Url = eventMessage.GetMenuItemUrl(controller, action),
                Visible = true,
                IconClass = iconClass,
                PermissionNames = new List<string> { permission }
            };
        }

        /// <summary>
        /// Prefixes a key, e.g. "Menu.Root" becomes "Plugins.Misc.BomInventory.Menu.Root".
        /// </summary>
        private string Resource(string key) => "Plugins.Misc.BomInventory." + key;

        public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            var plugin = await _pluginManager.LoadPluginBySystemNameAsync(BomInventoryDefaults.SystemName);
            // A plugin that cannot be loaded leaves the menu untouched, so no links to its pages
            // appear.
            if (plugin == null)
            {
                return;
            }

            // The root node has no URL or permission of its own; only its children link anywhere.
            var root = new AdminMenuItem
            {
                SystemName = BomInventoryDefaults.MenuRootSystemName,
                Title = await _localizationService.GetResourceAsync(Resource("Menu.Root")),
                Visible = true,
                IconClass = "fas fa-cubes"
            };

            root.ChildNodes.Add(await BuildChildAsync(eventMessage, "Recipes",  Resource("Menu.List"),          "Recipe",                   "List",      BomInventoryPermissionConfigManager.MANAGE_RECIPES,   "fas fa-list"));
            root.ChildNodes.Add(await BuildChildAsync(eventMessage, "Configuration", Resource("Menu.Configuration"), "BomInventoryConfiguration", "Configure", BomInventoryPermissionConfigManager.CONFIGURATION, "fas fa-cog"));

            eventMessage.RootMenuItem.ChildNodes.Add(root);
        }
    }
}
