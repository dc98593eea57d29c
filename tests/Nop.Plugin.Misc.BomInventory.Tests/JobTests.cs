/*
 * Posts recipe forms built by RecipeForm to the started host's recipe pages, then reads the
 * plugin's tables directly. The tests cover validation refusals, the two-active-recipe trial
 * quota, editing and deleting components, and production orders with waste and carried remainders.
 */
using System.Globalization;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Tests;

/// <summary>The recipe jobs run through the started host, each on a host and database of its own.</summary>
public class JobTests
{
    /// <summary>
    /// Flattens a recipe into the fields the recipe pages bind. Each component adds a
    /// Components.Index entry with its position, the ASP.NET Core MVC convention for binding a
    /// list, then its indexed fields. A component Id of 0 posts a new row, while an existing Id
    /// edits that row, as the Edit test shows. Decimals use the invariant culture, so 0.5 is posted
    /// as "0.5" whatever the machine's culture, and Active as lowercase "true" or "false".
    /// </summary>
    public static (string, string)[] RecipeForm(int finishedProductId, RecipeDeductionMode mode, bool active,
        params (int Id, int ProductId, decimal Quantity, decimal WastePercent)[] components) =>
    [
        ("FinishedProductId", finishedProductId.ToString()),
        ("DeductionModeId", ((int)mode).ToString()),
        ("Active", active.ToString().ToLowerInvariant()),
        .. components.SelectMany((c, i) => new[]
        {
            ("Components.Index", i.ToString()),
            ($"Components[{i}].Id", c.Id.ToString()),
            ($"Components[{i}].ComponentProductId", c.ProductId.ToString()),
            ($"Components[{i}].Quantity", c.Quantity.ToString(CultureInfo.InvariantCulture)),
            ($"Components[{i}].WastePercent", c.WastePercent.ToString(CultureInfo.InvariantCulture))
        })
    ];

    /// <summary>
    /// The cast to int follows from StockQuantity being read back as an integer column.
    /// </summary>
    private static async Task<int> Stock(TestNop nop, int productId) =>
        (int)await nop.ScalarAsync($"SELECT \"StockQuantity\" FROM \"Product\" WHERE \"Id\" = {productId}");

    [Fact]
    public async Task Create_RefusesInvalidRecipes_WithTheirMessage_AndSavesNothing()
    {
        await using var host = await TestHost.StartAsync();
        // An existing recipe making product 6 from product 5 gives two cases something to hit.
        // Adding 6 as a component of 5 would close the loop 5 to 6 to 5, and a new recipe for 6
        // meets this one.
        await host.Nop.AddRecipeAsync(6, RecipeDeductionMode.ProduceAhead, true, (5, 1m, 0m));
        // Each form breaks one rule and is otherwise valid: no finished product, zero quantity,
        // 101% waste, the product as its own component, product 1 twice, a circle, and a second
        // recipe for product 6.
        var cases = new (string Message, (string, string)[] Form)[]
        {
            ("Select a finished product.", RecipeForm(0, RecipeDeductionMode.AssembleOnSale, true, (0, 1, 1m, 0m))),
            ("The quantity must be greater than zero.", RecipeForm(5, RecipeDeductionMode.AssembleOnSale, true, (0, 1, 0m, 0m))),
            ("Waste must be between 0 and 100%.", RecipeForm(5, RecipeDeductionMode.AssembleOnSale, true, (0, 1, 1m, 101m))),
            ("A product cannot be a component of itself.", RecipeForm(5, RecipeDeductionMode.AssembleOnSale, true, (0, 5, 1m, 0m))),
            ("A component appears more than once.", RecipeForm(5, RecipeDeductionMode.AssembleOnSale, true, (0, 1, 1m, 0m), (0, 1, 2m, 0m))),
            ("This would create a circular recipe", RecipeForm(5, RecipeDeductionMode.AssembleOnSale, true, (0, 6, 1m, 0m))),
            ("This product already has a recipe.", RecipeForm(6, RecipeDeductionMode.AssembleOnSale, true, (0, 1, 1m, 0m)))
        };

        foreach (var (message, form) in cases)
        {
            var page = await host.PostAsync("/Admin/Recipe/Create", "/Admin/Recipe/Create", form);
            // A refused post re-renders the New recipe page with the message instead of saving.
            Assert.Contains(message, page);
            Assert.Contains("New recipe", page);
        }

        // Only the seeded recipe and its single component remain, so none of the seven forms saved
        // a partial row.
        Assert.Equal(1L, await host.Nop.ScalarAsync("SELECT count(*) FROM \"LSBI_ProductRecipe\""));
        Assert.Equal(1L, await host.Nop.ScalarAsync("SELECT count(*) FROM \"LSBI_RecipeComponent\""));
    }

    [Fact]
    public async Task TrialQuota_ANewOrReactivatedRecipePastTwoActive_IsKeptInactiveWithTheWarning()
    {
        await using var host = await TestHost.StartAsync();
        await host.Nop.AddRecipeAsync(5, RecipeDeductionMode.AssembleOnSale, true, (1, 1m, 0m));
        // Two active recipes already fill the trial's limit of 2.
        await host.Nop.AddRecipeAsync(6, RecipeDeductionMode.ProduceAhead, true, (1, 1m, 0m));

        var page = await host.PostAsync("/Admin/Recipe/Create", "/Admin/Recipe/Create", RecipeForm(3, RecipeDeductionMode.AssembleOnSale, true, (0, 1, 1m, 0m)));
        Assert.Contains("The free trial allows up to 2 active recipes.", page);
        // The third active recipe is still saved, but stored inactive with the warning shown.
        Assert.Equal(false, await host.Nop.ScalarAsync("SELECT \"Active\" FROM \"LSBI_ProductRecipe\" WHERE \"FinishedProductId\" = 3"));

        page = await host.PostAsync("/Admin/Recipe/Create", "/Admin/Recipe/Create", RecipeForm(2, RecipeDeductionMode.AssembleOnSale, false, (0, 1, 1m, 0m)));
        // A recipe posted as inactive does not count toward the quota, so no warning alert
        // appears.
        Assert.DoesNotContain("<div class=\"alert alert-Warning\">The free trial allows", page);
        Assert.Equal(false, await host.Nop.ScalarAsync("SELECT \"Active\" FROM \"LSBI_ProductRecipe\" WHERE \"FinishedProductId\" = 2"));

        var id = (int)await host.Nop.ScalarAsync("SELECT \"Id\" FROM \"LSBI_ProductRecipe\" WHERE \"FinishedProductId\" = 2");
        var componentId = (int)await host.Nop.ScalarAsync($"SELECT \"Id\" FROM \"LSBI_RecipeComponent\" WHERE \"ProductRecipeId\" = {id}");
        page = await host.PostAsync($"/Admin/Recipe/Edit/{id}", $"/Admin/Recipe/Edit/{id}",
            [("Id", id.ToString()), .. RecipeForm(2, RecipeDeductionMode.AssembleOnSale, true, (componentId, 1, 1m, 0m))]);
        Assert.Contains("The free trial allows up to 2 active recipes.", page);
        // The active count stays at the limit of 2.
        Assert.Equal(2L, await host.Nop.ScalarAsync("SELECT count(*) FROM \"LSBI_ProductRecipe\" WHERE \"Active\""));
    }

    [Fact]
    public async Task Edit_AddsChangesAndRemovesComponents_KeptRowsKeepTheirRemainder_ThenDeleteRemovesAll()
    {
        await using var host = await TestHost.StartAsync();
        var id = await host.Nop.AddRecipeAsync(5, RecipeDeductionMode.AssembleOnSale, true, (1, 1m, 0m), (2, 1m, 0m), (3, 1m, 0m));
        // Gives product 1's row a remainder of -0.25, so the test can see whether a kept row keeps
        // it through the edit.
        await host.Nop.ScalarAsync($"UPDATE \"LSBI_RecipeComponent\" SET \"RemainderAccumulator\" = -0.25 WHERE \"ComponentProductId\" = 1");
        var ids = new Dictionary<int, int>();
        for (var product = 1; product <= 3; product++)
            ids[product] = (int)await host.Nop.ScalarAsync($"SELECT \"Id\" FROM \"LSBI_RecipeComponent\" WHERE \"ComponentProductId\" = {product}");

        var page = await host.PostAsync($"/Admin/Recipe/Edit/{id}", $"/Admin/Recipe/Edit/{id}",
            [("Id", id.ToString()), ("save-continue", ""), .. RecipeForm(5, RecipeDeductionMode.AssembleOnSale, true, (ids[1], 1, 1m, 0m), (ids[2], 2, 3m, 5m), (0, 4, 1m, 0m))]);

        Assert.Contains("The recipe was updated.", page);
        Assert.Contains("Edit recipe", page);
        Assert.Equal(-0.25m, await host.Nop.ScalarAsync($"SELECT \"RemainderAccumulator\" FROM \"LSBI_RecipeComponent\" WHERE \"Id\" = {ids[1]}"));
        Assert.Equal(3m, await host.Nop.ScalarAsync($"SELECT \"Quantity\" FROM \"LSBI_RecipeComponent\" WHERE \"Id\" = {ids[2]}"));
        Assert.Equal(5m, await host.Nop.ScalarAsync($"SELECT \"WastePercent\" FROM \"LSBI_RecipeComponent\" WHERE \"Id\" = {ids[2]}"));
        // Display order follows the form's order, and product 3's row is gone.
        Assert.Equal("1,2,4", await host.Nop.ScalarAsync($"SELECT string_agg(\"ComponentProductId\"::text, ',' ORDER BY \"DisplayOrder\") FROM \"LSBI_RecipeComponent\" WHERE \"ProductRecipeId\" = {id}"));

        await host.Nop.AddRecipeAsync(6, RecipeDeductionMode.ProduceAhead, true, (1, 1m, 0m));
        page = await host.PostAsync($"/Admin/Recipe/Edit/{id}", $"/Admin/Recipe/Edit/{id}",
            [("Id", id.ToString()), .. RecipeForm(6, RecipeDeductionMode.AssembleOnSale, true, (ids[1], 1, 1m, 0m))]);
        Assert.Contains("This product already has a recipe.", page);
        // The refused edit left the recipe on product 5.
        Assert.Equal(5, await host.Nop.ScalarAsync($"SELECT \"FinishedProductId\" FROM \"LSBI_ProductRecipe\" WHERE \"Id\" = {id}"));

        // Delete is posted with no form fields, only the recipe Id in the path.
        page = await host.PostAsync($"/Admin/Recipe/Edit/{id}", $"/Admin/Recipe/Delete/{id}");

        Assert.Contains("The recipe was deleted.", page);
        // Only the recipe for product 6 added above remains, and none of the deleted recipe's
        // components survive.
        Assert.Equal(1L, await host.Nop.ScalarAsync("SELECT count(*) FROM \"LSBI_ProductRecipe\""));
        Assert.Equal(0L, await host.Nop.ScalarAsync($"SELECT count(*) FROM \"LSBI_RecipeComponent\" WHERE \"ProductRecipeId\" = {id}"));
    }

    [Fact]
    public async Task ProductionOrder_RaisesFinishedStock_AndConsumesComponentsWithWasteAndRemainder()
    {
        await using var host = await TestHost.StartAsync();
        // ProduceAhead recipe for product 6: 0.5 of product 1, and 2 of product 3 with 10% waste.
        var id = await host.Nop.AddRecipeAsync(6, RecipeDeductionMode.ProduceAhead, true, (1, 0.5m, 0m), (3, 2m, 10m));

        var page = await host.PostAsync($"/Admin/Recipe/Edit/{id}", "/Admin/Recipe/Produce", ("RecipeId", id.ToString()), ("Quantity", "3"));

        Assert.Contains("Produced 3 units.", page);
        // Product 6 starts at 0, so the finished stock now equals the 3 produced.
        Assert.Equal(3, await Stock(host.Nop, 6));
        Assert.Equal(99, await Stock(host.Nop, 1)); // 1.5 used: 1 now, 0.5 carried
        Assert.Equal(114, await Stock(host.Nop, 3)); // 3 x 2 x 1.1 = 6.6: 6 now, 0.6 carried
        // Three history rows: the finished product and its two components, all under the same
        // message.
        Assert.Equal(3L, await host.Nop.ScalarAsync("SELECT count(*) FROM \"StockQuantityHistory\" WHERE \"Message\" = 'BOM production order (+3 COOKIE-BATCH)'"));

        // A second order of one unit shows the remainders carried from the first one being used.
        await host.PostAsync($"/Admin/Recipe/Edit/{id}", "/Admin/Recipe/Produce", ("RecipeId", id.ToString()), ("Quantity", "1"));

        Assert.Equal(98, await Stock(host.Nop, 1)); // 0.5 + 0.5
        Assert.Equal(112, await Stock(host.Nop, 3)); // 0.6 + 2.2 = 2.8: 2 now, 0.8 carried
    }
}
