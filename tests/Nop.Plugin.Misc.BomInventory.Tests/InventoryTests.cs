/*
 * The seeded catalog has six products whose stocks start at 100,50,120,8,0,0 in Id order, and
 * every assertion compares against that. One test drives a kit order and its cancellation through
 * the host's product pages. The others call IProductService and IRecipeProductionService directly
 * in a TestNop database, to see which products move and how ProduceAsync refuses.
 */
using Nop.Core.Domain.Catalog;
using Nop.Plugin.Misc.BomInventory.Domain;
using Nop.Plugin.Misc.BomInventory.Services;
using Nop.Services.Catalog;
using Nop.Services.Configuration;

namespace Nop.Plugin.Misc.BomInventory.Tests;

/// <summary>Sale deduction and production orders: the order job through the host, their rules through the plugin's services.</summary>
public class InventoryTests
{
    /// <summary>
    /// Joins every product's stock in Id order, so one comparison also checks that products which
    /// should not move stayed put.
    /// </summary>
    private static async Task<string> Stocks(TestNop nop) =>
        (string)await nop.ScalarAsync("SELECT string_agg(\"StockQuantity\"::text, ',' ORDER BY \"Id\") FROM \"Product\"");

    [Fact]
    public async Task PlacingAnOrderOfAKit_DeductsItsComponents_CancellingReturnsThem()
    {
        await using var host = await TestHost.StartAsync();
        // AssembleOnSale kit 5 takes 2 of product 1 with 10% waste and 1 of product 4.
        await host.Nop.AddRecipeAsync(5, RecipeDeductionMode.AssembleOnSale, true, (1, 2m, 10m), (4, 1m, 0m));

        await host.PostAsync("/Admin/Product/Edit/5", "/Admin/Product/PlaceOrder/5", ("quantity", "3"));

        // Product 4 drops by 3 (one per kit), while the kit's own stock stays 0.
        Assert.Equal("94,50,120,5,0,0", await Stocks(host.Nop)); // flour 3 x 2 x 1.1 = 6.6: 6 now, 0.6 carried
        // One history row for each of the two components.
        Assert.Equal(2L, await host.Nop.ScalarAsync("SELECT count(*) FROM \"StockQuantityHistory\" WHERE \"Message\" LIKE '% — BOM component of KIT-BAKE'"));

        var page = await host.PostAsync("/Admin/Product/Edit/5", "/Admin/Product/CancelOrder/5", ("quantity", "3"));

        // Cancelling the same 3 kits restores every starting stock exactly.
        Assert.Equal("100,50,120,8,0,0", await Stocks(host.Nop));
        Assert.Contains("BOM component of KIT-BAKE", await host.GetAsync("/Admin/Product/Edit/1"));
        // After the cancel, product 4 is back at 8 at one per kit, so 8 kits fit. Product 1's 100
        // at 2.2 each would allow more.
        Assert.Contains("Can produce: 8 units", page);
    }

    [Fact]
    public async Task AdjustInventory_MovesOnlyTheProductItself_WhenSwitchedOffOrWithoutAnActiveAssembleRecipe()
    {
        await using var nop = await TestNop.CreateAsync();
        await nop.AddRecipeAsync(6, RecipeDeductionMode.AssembleOnSale, true, (1, 1m, 0m));
        await nop.AddRecipeAsync(2, RecipeDeductionMode.ProduceAhead, true, (1, 1m, 0m));
        await nop.AddRecipeAsync(3, RecipeDeductionMode.AssembleOnSale, false, (1, 1m, 0m));
        async Task Sell(int productId) => await nop.RunAsync<IProductService>(async service =>
            await service.AdjustInventoryAsync(await service.GetProductByIdAsync(productId), -1));

        await Sell(2); // ProduceAhead recipe
        await Sell(3); // inactive recipe
        await Sell(4); // no recipe
        // Products 2, 3 and 4 each lose only their own unit. Product 1, a component in all three
        // recipes, stays at 100.
        Assert.Equal("100,49,119,7,0,0", await Stocks(nop));

        await nop.RunAsync<ISettingService>(s => s.SaveSettingAsync(new BomInventorySettings { Enabled = false }));
        // With the plugin switched off, even product 6's active AssembleOnSale recipe is skipped:
        // product 6 goes to -1 and product 1 stays.
        await Sell(6);
        Assert.Equal("100,49,119,7,0,-1", await Stocks(nop));

        await nop.RunAsync<ISettingService>(s => s.SaveSettingAsync(new BomInventorySettings { Enabled = true }));
        await Sell(6);
        // Switched back on, product 1 gives its one unit, and product 6 itself still drops by one,
        // to -2.
        Assert.Equal("99,49,119,7,0,-2", await Stocks(nop));
    }

    [Fact]
    public async Task ProduceAsync_RefusesWithItsError_AndMovesNoStock()
    {
        await using var nop = await TestNop.CreateAsync();
        var batch = await nop.AddRecipeAsync(6, RecipeDeductionMode.ProduceAhead, true, (1, 1m, 0m));
        var kit = await nop.AddRecipeAsync(5, RecipeDeductionMode.AssembleOnSale, true, (1, 1m, 0m));
        // No components at all.
        var empty = await nop.AddRecipeAsync(2, RecipeDeductionMode.ProduceAhead, false);
        // Its finished product 3 is marked deleted on the next line.
        var orphan = await nop.AddRecipeAsync(3, RecipeDeductionMode.ProduceAhead, false, (1, 1m, 0m));
        await nop.ScalarAsync("UPDATE \"Product\" SET \"Deleted\" = true WHERE \"Id\" = 3");
        // Each case breaks one rule: quantity 0, an Id with no recipe, an AssembleOnSale recipe, a
        // recipe without components, and a deleted finished product.
        var cases = new (int RecipeId, int Quantity, string Error)[]
        {
            (batch, 0, "InvalidQuantity"),
            (999, 1, "RecipeNotFound"),
            (kit, 1, "WrongMode"),
            (empty, 1, "NoComponents"),
            (orphan, 1, "FinishedProductMissing")
        };

        foreach (var (recipeId, quantity, error) in cases)
        {
            var result = await nop.GetAsync<IRecipeProductionService, ProductionResult>(s => s.ProduceAsync(recipeId, quantity));
            Assert.False(result.Success);
            Assert.Equal("Plugins.Misc.BomInventory.Production.Error." + error, result.ErrorResourceKey);
        }

        // After all five refusals, stock is unchanged and no history row was written.
        Assert.Equal("100,50,120,8,0,0", await Stocks(nop));
        Assert.Equal(0L, await nop.ScalarAsync("SELECT count(*) FROM \"StockQuantityHistory\""));
    }
}
