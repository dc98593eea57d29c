using System.Net;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Tests;

/// <summary>One host with the sample catalog (1 flour, 2 sugar, 3 egg, 4 gift box, 5 kit, 6 cookie batch) and two recipes.</summary>
public sealed class PageHost : IAsyncLifetime
{
    public TestHost Host { get; private set; }
    public int KitRecipeId { get; private set; }
    public int BatchRecipeId { get; private set; }

    public async Task InitializeAsync()
    {
        Host = await TestHost.StartAsync();
        KitRecipeId = await Host.Nop.AddRecipeAsync(5, RecipeDeductionMode.AssembleOnSale, true, (1, 2m, 10m), (4, 1m, 0m));
        BatchRecipeId = await Host.Nop.AddRecipeAsync(6, RecipeDeductionMode.ProduceAhead, true, (1, 0.5m, 0m), (3, 2m, 0m));
    }

    public async Task DisposeAsync() => await Host.DisposeAsync();
}

public class PageTests(PageHost fixture) : IClassFixture<PageHost>
{
    private TestHost Host => fixture.Host;

    [Fact]
    public async Task RecipeList_ShowsTrialBanner_InEnglishAndSpanish()
    {
        var page = await Host.GetAsync("/Admin/Recipe/List");
        Assert.Contains("Recipes (bill of materials)", page);
        Assert.Contains("2 of 2 active recipes used.", page);
        Assert.Contains("The free trial allows up to 2 active recipes.", page);
        Assert.DoesNotContain("id=\"hook-warning\"", page);

        await Host.GetAsync("/Admin/Common/SetLanguage/2");
        try
        {
            page = await Host.GetAsync("/Admin/Recipe/List");
            Assert.Contains("Recetas (lista de materiales)", page);
            Assert.Contains("2 de 2 recetas activas utilizadas.", page);
        }
        finally
        {
            await Host.GetAsync("/Admin/Common/SetLanguage/1");
        }
    }

    [Fact]
    public async Task CreatePage_PrefillsTheFinishedProduct()
    {
        var page = await Host.GetAsync("/Admin/Recipe/Create?productId=6");

        Assert.Contains("New recipe", page);
        Assert.Contains("value=\"Cookie batch (COOKIE-BATCH)\"", page);
        Assert.Contains("<option selected=\"selected\" value=\"10\">Assemble on sale (make to order)</option>", page);
        Assert.Contains("No components yet.", page);
    }

    [Fact]
    public async Task EditPage_ShowsComponentsFigures_AndTheProductionFormOfItsMode()
    {
        var kit = await Host.GetAsync($"/Admin/Recipe/Edit/{fixture.KitRecipeId}");
        Assert.Contains("value=\"Flour (kg) (FLOUR)\"", kit);
        Assert.Contains("<strong>8 units</strong>", kit); // the 8 gift boxes in stock
        Assert.Contains("<strong>3.26</strong>", kit); // 0.80 x 2 x 1.1 + 1.50
        Assert.Contains("<strong>6.00</strong>", kit);
        Assert.Contains("class=\"low-stock\"", kit);
        Assert.Contains("id=\"production-not-applicable\"", kit);

        var batch = await Host.GetAsync($"/Admin/Recipe/Edit/{fixture.BatchRecipeId}");
        Assert.Contains("id=\"production-form\"", batch);
        Assert.Contains("You can produce up to 60 units", batch); // 120 eggs / 2
    }

    [Fact]
    public async Task ConfigurePage_ShowsHookTrialUsageAndDomain()
    {
        var page = await Host.GetAsync("/Admin/BomInventoryConfiguration/Configure");

        Assert.Contains("The inventory hook is active", page);
        Assert.Contains("Running in trial mode on localhost.", page);
        Assert.Contains("<strong id=\"detected-domain\">localhost</strong>", page);
        Assert.Contains("2 of 2 active recipes used.", page);
        Assert.Contains("id=\"Enabled\" name=\"Enabled\" value=\"true\"", page);
    }

    [Fact]
    public async Task ProductPage_ShowsTheRecipePanel_OrACreateLink()
    {
        var kit = await Host.GetAsync("/Admin/Product/Edit/5");
        Assert.Contains("2 components", kit);
        Assert.Contains("Can produce: 8 units", kit);
        Assert.Contains("Roll-up cost: 3.26 (product cost: 6.00)", kit);
        Assert.Contains("1 low-stock component(s)", kit);
        Assert.Contains($"/Admin/Recipe/Edit/{fixture.KitRecipeId}\">Manage recipe", kit);

        var flour = await Host.GetAsync("/Admin/Product/Edit/1");
        Assert.Contains("No recipe yet.", flour);
        Assert.Contains(WebUtility.HtmlEncode("/Admin/Recipe/Create?productId=1"), flour);
    }
}
