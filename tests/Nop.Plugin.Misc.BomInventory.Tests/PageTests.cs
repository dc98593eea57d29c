/*
 * Exercises the plugin's admin pages over HTTP against one PageHost shared by the whole class: the
 * recipe list and its JSON grid, recipe creation, product search, the edit page, the configuration
 * page and the recipe panel on the product page. The expected figures come from the sample catalog
 * and the recipes seeded in InitializeAsync, so any change to that data means recomputing the
 * numbers asserted here. Because the tests share one database and one client with cookies, a
 * recipe created or a language chosen in one test is seen by the others.
 */
using System.Net;
using System.Text.Json;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Tests;

/// <summary>
/// One host with the sample catalog (1 flour, 2 sugar, 3 egg, 4 gift box, 5 kit, 6 cookie batch), two active
/// recipes and an inactive one whose component product (999) is missing.
/// </summary>
public sealed class PageHost : IAsyncLifetime
{
    public TestHost Host { get; private set; }
    public int KitRecipeId { get; private set; }
    public int BatchRecipeId { get; private set; }

    public async Task InitializeAsync()
    {
        Host = await TestHost.StartAsync();
        // Kit recipe: 2 kg of flour at 10% waste, so 2 x (1 + 10/100) = 2.2 kg per kit, plus one
        // gift box with no waste.
        KitRecipeId = await Host.Nop.AddRecipeAsync(5, RecipeDeductionMode.AssembleOnSale, true, (1, 2m, 10m), (4, 1m, 0m));
        // Batch recipe: 0.5 kg of flour and 2 eggs per unit, in the produce-ahead mode whose edit
        // page offers a production form.
        BatchRecipeId = await Host.Nop.AddRecipeAsync(6, RecipeDeductionMode.ProduceAhead, true, (1, 0.5m, 0m), (3, 2m, 0m));
        // Inactive recipe for the egg product whose only component, product 999, does not exist.
        await Host.Nop.AddRecipeAsync(3, RecipeDeductionMode.AssembleOnSale, false, (999, 1m, 0m));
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
        // Only the two active recipes count toward the trial limit; the inactive egg recipe is
        // left out.
        Assert.Contains("2 of 2 active recipes used.", page);
        Assert.Contains("The free trial allows up to 2 active recipes.", page);
        Assert.DoesNotContain("id=\"hook-warning\"", page);

        // The language is kept in the client's cookies, so it is switched back in finally;
        // otherwise later tests in this class would read Spanish pages.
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
    public async Task RecipeGrid_FiltersByNameAndState_AndComputesEachRow()
    {
        // Posts the grid's paging and filter fields and returns the rows from the Data array of
        // the JSON answer.
        async Task<JsonElement[]> Grid(string name, int state) => JsonDocument.Parse(await Host.PostAsync("/Admin/Recipe/List", "/Admin/Recipe/RecipeList",
            ("SearchProductName", name), ("SearchActiveId", state.ToString()), ("Start", "0"), ("Length", "15"))).RootElement.GetProperty("Data").EnumerateArray().ToArray();

        // The name filter matches part of the product name, and state 0 returns rows whether they
        // are active or not.
        var kit = Assert.Single(await Grid("gift kit", 0));
        Assert.Equal("KIT-BAKE", kit.GetProperty("FinishedProductSku").GetString());
        Assert.Equal(10, kit.GetProperty("DeductionModeId").GetInt32());
        Assert.Equal(2, kit.GetProperty("ComponentCount").GetInt32());
        Assert.Equal(8, kit.GetProperty("ProducibleQuantity").GetInt32()); // least of floor(100 / 2.2) and floor(8 / 1)
        Assert.Equal(3.26m, kit.GetProperty("RollupCost").GetDecimal()); // 0.80 x 2.2 + 1.50 x 1
        Assert.False(kit.GetProperty("HasMissingComponent").GetBoolean());

        // State 2 finds the inactive egg recipe; because its component is missing it cannot be
        // produced, so ProducibleQuantity is 0.
        var inactive = Assert.Single(await Grid("egg", 2));
        Assert.Equal("Egg", inactive.GetProperty("FinishedProductName").GetString());
        Assert.True(inactive.GetProperty("HasMissingComponent").GetBoolean());
        Assert.Equal(0, inactive.GetProperty("ProducibleQuantity").GetInt32());

        // State 1 yields the two active recipes, the name filter ignores case, and the active kit
        // is absent under state 2.
        Assert.Equal(2, (await Grid("", 1)).Length);
        Assert.Single(await Grid("EGG", 0));
        Assert.Empty(await Grid("gift kit", 2));
    }

    [Fact]
    public async Task CreatingAValidRecipe_SavesItAndListsIt()
    {
        // Posts a recipe for product 2 (sugar) with one component, built by RecipeForm.
        var page = await Host.PostAsync("/Admin/Recipe/Create", "/Admin/Recipe/Create", JobTests.RecipeForm(2, RecipeDeductionMode.AssembleOnSale, false, (0, 1, 1m, 0m)));

        Assert.Contains("The recipe was created.", page);
        Assert.Contains("Recipes (bill of materials)", page);
        // Joining recipe and component rows shows that the recipe and its single component were
        // saved together.
        Assert.Equal(1L, await Host.Nop.ScalarAsync("SELECT count(*) FROM \"LSBI_ProductRecipe\" r JOIN \"LSBI_RecipeComponent\" c ON c.\"ProductRecipeId\" = r.\"Id\" WHERE r.\"FinishedProductId\" = 2"));
        Assert.Contains("Sugar (kg)", await Host.PostAsync("/Admin/Recipe/List", "/Admin/Recipe/RecipeList", ("SearchProductName", "sugar"), ("Length", "15")));
    }

    [Fact]
    public async Task ProductSearch_AnswersTheMatchingProductsAsJson()
    {
        // The term matches only Flour; the figures asserted are its catalog stock and cost.
        var product = Assert.Single(JsonDocument.Parse(await Host.GetAsync("/Admin/Recipe/ProductSearch?term=flo")).RootElement.EnumerateArray());

        Assert.Equal(1, product.GetProperty("Id").GetInt32());
        Assert.Equal("Flour (kg)", product.GetProperty("Name").GetString());
        Assert.Equal("FLOUR", product.GetProperty("Sku").GetString());
        Assert.Equal(100, product.GetProperty("StockQuantity").GetInt32());
        Assert.Equal(0.8m, product.GetProperty("ProductCost").GetDecimal());
    }

    [Fact]
    public async Task CreatePage_PrefillsTheFinishedProduct()
    {
        var page = await Host.GetAsync("/Admin/Recipe/Create?productId=6");

        Assert.Contains("New recipe", page);
        // The finished-product field shows the prefilled product as its name followed by its SKU,
        // and the mode select defaults to value 10.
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
        // 6.00 is the finished product's own cost, shown beside the roll-up cost as on the product
        // page.
        Assert.Contains("<strong>6.00</strong>", kit);
        // At least one component is flagged as low on stock; the product page counts exactly one.
        Assert.Contains("class=\"low-stock\"", kit);
        // The kit is an assemble-on-sale recipe, so its page shows a not-applicable notice instead
        // of a production form.
        Assert.Contains("id=\"production-not-applicable\"", kit);

        // Batch limit: flour allows floor(100 / 0.5) = 200 units and eggs floor(120 / 2) = 60, so
        // the lower figure, 60, is offered.
        var batch = await Host.GetAsync($"/Admin/Recipe/Edit/{fixture.BatchRecipeId}");
        Assert.Contains("id=\"production-form\"", batch);
        Assert.Contains("You can produce up to 60 units", batch); // 120 eggs / 2
    }

    [Fact]
    public async Task ConfigurePage_ShowsHookTrialUsageAndDomain()
    {
        var page = await Host.GetAsync("/Admin/BomInventoryConfiguration/Configure");

        // Enabled is still true here, since no test in this class saves the configuration form.
        Assert.Contains("The inventory hook is active", page);
        Assert.Contains("Running in trial mode on localhost.", page);
        Assert.Contains("<strong id=\"detected-domain\">localhost</strong>", page);
        Assert.Contains("2 of 2 active recipes used.", page);
        Assert.Contains("id=\"Enabled\" name=\"Enabled\" value=\"true\"", page);
    }

    [Fact]
    public async Task ProductPage_ShowsTheRecipePanel_OrACreateLink()
    {
        // The kit's product page repeats the edit page's figures and links to its recipe.
        var kit = await Host.GetAsync("/Admin/Product/Edit/5");
        Assert.Contains("2 components", kit);
        Assert.Contains("Can produce: 8 units", kit);
        Assert.Contains("Roll-up cost: 3.26 (product cost: 6.00)", kit);
        Assert.Contains("1 low-stock component(s)", kit);
        Assert.Contains($"/Admin/Recipe/Edit/{fixture.KitRecipeId}\">Manage recipe", kit);

        // Flour has no recipe, so its page offers a create link; the link is HTML-encoded in the
        // markup, hence WebUtility.HtmlEncode.
        var flour = await Host.GetAsync("/Admin/Product/Edit/1");
        Assert.Contains("No recipe yet.", flour);
        Assert.Contains(WebUtility.HtmlEncode("/Admin/Recipe/Create?productId=1"), flour);
    }
}
