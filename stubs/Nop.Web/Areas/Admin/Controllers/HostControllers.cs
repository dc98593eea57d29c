// Stand-in for nopCommerce's admin pages that the plugin's jobs pass through: plugins, products (with the
// product page's widget zone and an order's stock change), schedule tasks, and the admin language.
using LinqToDB.Async;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Web.Areas.Admin.Controllers;

public record PluginRow(PluginDescriptor Descriptor, string InstalledVersion, string ConfigurationUrl);

public record ProductPage(Product Product, IList<StockQuantityHistory> History, IList<Type> Widgets);

[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class PluginController(PluginsInfo pluginsInfo, IPluginService pluginService, IPluginManager<IPlugin> pluginManager,
    PluginLifecycle lifecycle, INotificationService notificationService) : Controller
{
    public async Task<IActionResult> List()
    {
        var rows = new List<PluginRow>();
        foreach (var descriptor in pluginsInfo.Descriptors)
        {
            var plugin = await pluginManager.LoadPluginBySystemNameAsync(descriptor.SystemName);
            rows.Add(new PluginRow(descriptor, await pluginService.GetInstalledVersionAsync(descriptor), plugin?.GetConfigurationPageUrl()));
        }

        return View(rows);
    }

    [HttpPost]
    public async Task<IActionResult> Install(string systemName)
    {
        // The plugin is installed at once, within this request; nopCommerce's admin only marks it
        // to be installed and runs the installation when the application next restarts.
        await lifecycle.InstallAsync(pluginsInfo.Descriptors.Single(d => d.SystemName == systemName));
        notificationService.SuccessNotification($"The plugin {systemName} has been installed");
        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall(string systemName)
    {
        // Likewise uninstalled at once, where nopCommerce waits for the next restart.
        await lifecycle.UninstallAsync(pluginsInfo.Descriptors.Single(d => d.SystemName == systemName));
        notificationService.SuccessNotification($"The plugin {systemName} has been uninstalled");
        return RedirectToAction(nameof(List));
    }
}

[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class ProductController(IProductService productService, IRepository<StockQuantityHistory> historyRepository,
    WidgetSettings widgetSettings, IPluginManager<IWidgetPlugin> widgetPluginManager, INotificationService notificationService) : Controller
{
    public async Task<IActionResult> List() => View(await productService.SearchProductsAsync());

    public async Task<IActionResult> Edit(int id)
    {
        var product = await productService.GetProductByIdAsync(id);
        if (product is null)
            return RedirectToAction(nameof(List));

        var history = await historyRepository.Table.Where(h => h.ProductId == id).OrderByDescending(h => h.Id).ToListAsync();
        var widgets = new List<Type>();
        foreach (var systemName in widgetSettings.ActiveWidgetSystemNames)
        {
            var plugin = await widgetPluginManager.LoadPluginBySystemNameAsync(systemName);
            if (plugin is not null && (await plugin.GetWidgetZonesAsync()).Contains(AdminWidgetZones.ProductDetailsBlock))
                widgets.Add(plugin.GetWidgetViewComponent(AdminWidgetZones.ProductDetailsBlock));
        }

        return View(new ProductPage(product, history, widgets));
    }

    /// <summary>As nopCommerce's order processing: placing an order takes the ordered quantity off.</summary>
    [HttpPost]
    public async Task<IActionResult> PlaceOrder(int id, int quantity)
    {
        await productService.AdjustInventoryAsync(await productService.GetProductByIdAsync(id), -quantity, string.Empty,
            $"The stock quantity has been reduced when an order of {quantity} was placed");
        notificationService.SuccessNotification("The order has been placed");
        return RedirectToAction(nameof(Edit), new { id });
    }

    /// <summary>Cancelling (or refunding) the order gives the quantity back.</summary>
    [HttpPost]
    public async Task<IActionResult> CancelOrder(int id, int quantity)
    {
        await productService.AdjustInventoryAsync(await productService.GetProductByIdAsync(id), quantity, string.Empty,
            $"The stock quantity has been increased when an order of {quantity} was cancelled");
        notificationService.SuccessNotification("The order has been cancelled");
        return RedirectToAction(nameof(Edit), new { id });
    }
}

[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class ScheduleTaskController(IScheduleTaskService taskService, ScheduleTaskRunner taskRunner, INotificationService notificationService) : Controller
{
    public async Task<IActionResult> List() => View(await taskService.GetAllTasksAsync());

    [HttpPost]
    public async Task<IActionResult> RunNow(int id)
    {
        var task = await taskService.GetTaskByIdAsync(id);
        try
        {
            await taskRunner.ExecuteAsync(task);
            notificationService.SuccessNotification($"The task \"{task.Name}\" has run");
        }
        catch (Exception exception)
        {
            notificationService.ErrorNotification($"The task \"{task.Name}\" failed: {exception.Message}");
        }

        return RedirectToAction(nameof(List));
    }
}

[Area(AreaNames.ADMIN)]
public class CommonController : Controller
{
    public IActionResult SetLanguage(int id, string returnUrl)
    {
        // The choice lives only in a cookie and the id is not looked up. nopCommerce's admin loads
        // the language and saves it with the current customer through IWorkContext. It also sends
        // a missing or non-local return URL to the admin home page, where LocalRedirect here
        // throws.
        Response.Cookies.Append(WorkContext.LanguageCookie, id.ToString());
        return LocalRedirect(string.IsNullOrEmpty(returnUrl) ? "/Admin/Plugin/List" : returnUrl);
    }
}
