using System;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;
using Nop.Plugin.Misc.BomInventory.Domain;
using Nop.Services.Catalog;
using Nop.Data;

namespace Nop.Plugin.Misc.BomInventory.Services;

/// <summary>
/// The ProduceAhead (production) path — a deliberate user action: add the finished
/// good's stock (POSITIVE entry), then deduct -qty x component quantity x (1 + waste%)
/// per component, with the remainder accumulator. Every write goes through
/// IProductService methods, so each one leaves a stock history row; the finished-good add
/// runs inside the recipe marker so the override passes it through.
/// </summary>
public class RecipeProductionService : IRecipeProductionService
{
    private readonly IProductRecipeService _recipeService;
    private readonly IProductService _productService;
    private readonly IRepository<RecipeComponent> _componentRepository;

    public RecipeProductionService(IProductRecipeService recipeService,
        IProductService productService,
        IRepository<RecipeComponent> componentRepository)
    {
        _recipeService = recipeService;
        _productService = productService;
        _componentRepository = componentRepository;
    }

    /// <summary>
    /// Validates, adds the finished stock, then deducts each component with the remainder
    /// accumulator (fractional parts carry to the next run). A missing or deleted component
    /// is skipped.
    /// </summary>
    public virtual async Task<ProductionResult> ProduceAsync(int recipeId, int quantity)
    {
        // Every check below runs before the first stock write, so a refused order moves no stock
        // and leaves no history row.
        if (quantity <= 0)
            return ProductionResult.Fail("Plugins.Misc.BomInventory.Production.Error.InvalidQuantity");

        var recipe = await _recipeService.GetRecipeByIdAsync(recipeId);
        if (recipe == null)
            return ProductionResult.Fail("Plugins.Misc.BomInventory.Production.Error.RecipeNotFound");
        if (recipe.DeductionMode != RecipeDeductionMode.ProduceAhead)
            return ProductionResult.Fail("Plugins.Misc.BomInventory.Production.Error.WrongMode");

        var finishedProduct = await _productService.GetProductByIdAsync(recipe.FinishedProductId);
        if (finishedProduct == null || finishedProduct.Deleted)
            return ProductionResult.Fail("Plugins.Misc.BomInventory.Production.Error.FinishedProductMissing");

        var components = await _recipeService.GetComponentsByRecipeIdAsync(recipe.Id);
        // This is refused before the finished add, so a recipe without components never creates
        // finished stock out of nothing.
        if (components.Count == 0)
            return ProductionResult.Fail("Plugins.Misc.BomInventory.Production.Error.NoComponents");

        // The finished add and every component row carry the same production-order message.
        var sku = !string.IsNullOrEmpty(finishedProduct.Sku)
            ? finishedProduct.Sku
            : finishedProduct.Name;
        // The tests match this text exactly, for example 'BOM production order (+3 COOKIE-BATCH)'.
        var message = $"BOM production order (+{quantity} {sku})";

        // Finished-good stock ADD inside the marker scope, so the override passes it through
        // instead of exploding the recipe.
        await RecipeAwareProductService.RunWithoutRecipeAsync(
            () => _productService.AdjustInventoryAsync(finishedProduct, quantity, string.Empty, message));

        // Component DEDUCTIONS (delta -qty per component) with the remainder accumulator,
        // each labelled with the same message.
        foreach (var component in components)
        {
            var componentProduct = await _productService.GetProductByIdAsync(component.ComponentProductId);
            // A skipped component keeps its remainder untouched, and its share of this run is not
            // carried anywhere.
            if (componentProduct == null || componentProduct.Deleted)
                continue; // graceful skip

            // A negative waste percent counts as zero, so waste can only raise consumption.
            var waste = component.WastePercent > 0m ? component.WastePercent : 0m;
            // Example: 3 units at 2 each with 10% waste gives -6.6 plus a remainder of 0, so -6 is
            // applied and -0.6 stored. A next single unit gives -2.2 - 0.6 = -2.8, so -2 is
            // applied and -0.8 stored. Truncation goes toward zero, so the remainder keeps the
            // sign of raw and stays below one unit.
            var raw = -quantity * component.Quantity *
                (1m + waste / 100m) + component.RemainderAccumulator;
            var applied = (int)Math.Truncate(raw);
            component.RemainderAccumulator = raw - applied;
            // The remainder is stored before the zero check, so a run that deducts nothing still
            // keeps its fraction for the next run.
            await _componentRepository.UpdateAsync(component, false);

            if (applied == 0)
                continue;

            // Runs outside the marker scope, so it goes through the recipe-aware override and
            // writes a stock history row with the production message.
            await _productService.AdjustInventoryAsync(componentProduct, applied, string.Empty, message);
        }

        // This reports the requested quantity even when some components were skipped.
        return ProductionResult.Ok(quantity);
    }
}
