/*
 * Drives the admin plugin list of a host started without the plugin installed. Installing through
 * the page adds the plugin's entry and its admin menu links, and uninstalling removes them again.
 */
namespace Nop.Plugin.Misc.BomInventory.Tests;

public class HostTests
{
    [Fact]
    public async Task PluginsPage_InstallsThePlugin_ItsMenuShowsUntilUninstalled()
    {
        await using var host = await TestHost.StartAsync(install: false);
        // The name is matched with its HTML-encoded ampersand, the form the page's markup holds,
        // so a raw "&" would never match.
        Assert.DoesNotContain("Kit &amp; Recipe Inventory</strong>", await host.GetAsync("/Admin/Plugin/List"));

        var page = await host.PostAsync("/Admin/Plugin/List", "/Admin/Plugin/Install", ("systemName", "Misc.BomInventory"));

        Assert.Contains("Kit &amp; Recipe Inventory</strong>", page);
        Assert.Contains("<a href=\"/Admin/Recipe/List\">Recipes (BOM)</a>", page);
        Assert.Contains("<a href=\"/Admin/BomInventoryConfiguration/Configure\">Configuration</a>", page);
        Assert.Contains("/Admin/BomInventoryConfiguration/Configure\">Configure</a>", page);

        page = await host.PostAsync("/Admin/Plugin/List", "/Admin/Plugin/Uninstall", ("systemName", "Misc.BomInventory"));

        Assert.DoesNotContain("Kit &amp; Recipe Inventory</strong>", page);
        Assert.DoesNotContain("/Admin/Recipe/List", page);
    }
}
