using Nop.Core.Caching;

namespace Nop.Plugin.Misc.BomInventory;

/// <summary>
/// Constants that tie the plugin's names, views, cache keys and scheduled task together; changing a
/// value here changes it for every place that reads it.
/// </summary>
public static class BomInventoryDefaults
{
    /// <summary>
    /// The plugin SystemName from plugin.json.
    /// </summary>
    public const string SystemName = "Misc.BomInventory";

    /// <summary>
    /// The root admin menu node.
    /// </summary>
    public const string MenuRootSystemName = "Misc.BomInventory.Menu";

    /// <summary>
    /// Prefix of every locale string this plugin adds.
    /// </summary>
    public const string LocalePrefix = "Plugins.Misc.BomInventory";

    /// <summary>
    /// Site path of the admin views.
    /// </summary>
    public const string AdminViewPath = "~/Plugins/Misc.BomInventory/Areas/Admin/Views";

    /// <summary>
    /// Cache prefix owned by this plugin for recipe caching.
    /// </summary>
    public const string RecipeCachePrefix = "Nop.plugin.misc.bominventory.recipe.";

    /// <summary>
    /// Cache key of a recipe looked up by its finished product; the key pattern starts with RecipeCachePrefix.
    /// </summary>
    public static CacheKey RecipeByProductCacheKey =>
        new("Nop.plugin.misc.bominventory.recipe.byproduct.{0}");

    /// <summary>
    /// AdminView("X", "Y") yields "~/Plugins/Misc.BomInventory/Areas/Admin/Views/X/Y.cshtml".
    /// </summary>
    public static string AdminView(string controller, string view) =>
        $"{AdminViewPath}/{controller}/{view}.cshtml";

    public const string HeartbeatTaskName = "BOM Inventory license validation";
    /// <summary>
    /// An assembly-qualified "Type, Assembly" name, so renaming the task class, its namespace or
    /// the assembly must be matched here.
    /// </summary>
    public const string HeartbeatTaskType =
        "Nop.Plugin.Misc.BomInventory.Services.ScheduleTasks.LicenseHeartbeatTask, Nop.Plugin.Misc.BomInventory";
    /// <summary>
    /// 21600 seconds is 6 hours.
    /// </summary>
    public const int HeartbeatTaskPeriodSeconds = 21600;
}
