/*
 * Stores and queries recipes and their components through repositories. The active-recipe lookup
 * per product is cached under one prefix, and every insert, update or delete clears that prefix.
 * It computes how many finished units the current component stock allows and a roll-up cost from
 * component product costs, both scaling each quantity by its waste percentage. A depth-first walk
 * over recipes reports whether adding components would make a product depend on itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LinqToDB;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Data;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Services;

public class ProductRecipeService(
    IRepository<ProductRecipe> recipeRepository,
    IRepository<RecipeComponent> componentRepository,
    IRepository<Nop.Core.Domain.Catalog.Product> productRepository,
    IStaticCacheManager staticCacheManager) : IProductRecipeService
{
    private async Task InvalidateRecipeCacheAsync()
    {
        // Every key under the prefix is removed, not just one product's, so any recipe or
        // component write clears all cached active-recipe lookups.
        await staticCacheManager.RemoveByPrefixAsync(BomInventoryDefaults.RecipeCachePrefix);
    }

    public virtual async Task<ProductRecipe> GetRecipeByIdAsync(int recipeId)
    {
        // Ids of zero or less return null without touching the database.
        if (recipeId <= 0)
            return null;

        // A default cache key means the read goes to the database without caching.
        return await recipeRepository.GetByIdAsync(recipeId, cache => default);
    }

    /// <summary>
    /// Returns a recipe for the product whatever its state, preferring an
    /// active one over an inactive one.
    /// </summary>
    public virtual async Task<ProductRecipe> GetRecipeByFinishedProductIdAsync(int finishedProductId)
    {
        if (finishedProductId <= 0)
            return null;

        // Sorting by Active descending puts active recipes first. Among several matches, the shown
        // code does not fix which one is returned.
        return await recipeRepository.Table
            .Where(r => r.FinishedProductId == finishedProductId)
            .OrderByDescending(r => r.Active)
            .FirstOrDefaultAsync();
    }

    public virtual async Task<ProductRecipe> GetActiveRecipeByFinishedProductIdAsync(int finishedProductId)
    {
        if (finishedProductId <= 0)
            return null;

        var cacheKey = staticCacheManager.PrepareKeyForDefaultCache(
            BomInventoryDefaults.RecipeByProductCacheKey,
            finishedProductId);

        // The lowest StoreId among active recipes wins. Active recipes with StoreId 0 and 2 return
        // the StoreId 0 one.
        return await staticCacheManager.GetAsync(cacheKey, async () => await recipeRepository.Table
            .Where(r => r.FinishedProductId == finishedProductId && r.Active)
            .OrderBy(r => r.StoreId)
            .FirstOrDefaultAsync());
    }

    public virtual async Task<IPagedList<ProductRecipe>> GetAllRecipesAsync(
        string finishedProductName = null,
        bool? activeOnly = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue)
    {
        // Null means no name filter. An empty array means a name was given but no product matched,
        // so the page comes back empty.
        int[] matchingProductIds = null;

        if (!string.IsNullOrWhiteSpace(finishedProductName))
        {
            var term = finishedProductName.Trim();
            // Deleted products are excluded. Their ids are fetched first and then matched with
            // Contains inside the recipe query.
            matchingProductIds = await productRepository.Table
                .Where(p => !p.Deleted && p.Name.Contains(term))
                .Select(p => p.Id)
                .ToArrayAsync();
        }

        return await recipeRepository.GetAllPagedAsync(query =>
        {
            if (activeOnly.HasValue)
                query = query.Where(r => r.Active == activeOnly.Value);

            if (matchingProductIds is not null)
                query = query.Where(r => matchingProductIds.Contains(r.FinishedProductId));

            // The most recently updated recipes come first.
            return query.OrderByDescending(r => r.UpdatedOnUtc);
        }, pageIndex, pageSize);
    }

    public virtual async Task InsertRecipeAsync(ProductRecipe recipe)
    {
        ArgumentNullException.ThrowIfNull(recipe);

        await recipeRepository.InsertAsync(recipe);
        await InvalidateRecipeCacheAsync();
    }

    public virtual async Task UpdateRecipeAsync(ProductRecipe recipe)
    {
        ArgumentNullException.ThrowIfNull(recipe);

        await recipeRepository.UpdateAsync(recipe);
        await InvalidateRecipeCacheAsync();
    }

    public virtual async Task DeleteRecipeAsync(ProductRecipe recipe)
    {
        ArgumentNullException.ThrowIfNull(recipe);

        // Components are removed before their recipe, so none are left pointing at a missing
        // recipe.
        var components = await GetComponentsByRecipeIdAsync(recipe.Id);

        if (components.Count > 0)
            await componentRepository.DeleteAsync(components);

        await recipeRepository.DeleteAsync(recipe);
        await InvalidateRecipeCacheAsync();
    }

    public virtual async Task<IList<RecipeComponent>> GetComponentsByRecipeIdAsync(int recipeId)
    {
        if (recipeId <= 0)
            return new List<RecipeComponent>();

        return await componentRepository.Table
            .Where(c => c.ProductRecipeId == recipeId)
            .OrderBy(c => c.DisplayOrder)
            .ThenBy(c => c.Id)
            .ToListAsync();
    }

    public virtual async Task<RecipeComponent> GetComponentByIdAsync(int componentId)
    {
        if (componentId <= 0)
            return null;

        return await componentRepository.GetByIdAsync(componentId, cache => default);
    }

    public virtual async Task InsertComponentAsync(RecipeComponent component)
    {
        ArgumentNullException.ThrowIfNull(component);

        await componentRepository.InsertAsync(component);
        await InvalidateRecipeCacheAsync();
    }

    public virtual async Task UpdateComponentAsync(RecipeComponent component)
    {
        ArgumentNullException.ThrowIfNull(component);

        await componentRepository.UpdateAsync(component);
        await InvalidateRecipeCacheAsync();
    }

    public virtual async Task DeleteComponentAsync(RecipeComponent component)
    {
        ArgumentNullException.ThrowIfNull(component);

        await componentRepository.DeleteAsync(component);
        await InvalidateRecipeCacheAsync();
    }

    public virtual async Task<int> CalculateProducibleQuantityAsync(int recipeId)
    {
        var components = await GetComponentsByRecipeIdAsync(recipeId);

        // A recipe with no components yields 0, not an unlimited count.
        if (components.Count == 0)
            return 0;

        var producible = int.MaxValue;

        foreach (var component in components)
        {
            var consumption = ConsumptionPerUnit(component);

            // A component with zero or negative consumption puts no limit on output and is
            // skipped.
            if (consumption <= 0)
                continue;

            var ingredient = await productRepository.GetByIdAsync(component.ComponentProductId, cache => default);

            // A missing or deleted ingredient makes the whole recipe unproducible.
            if (ingredient is null || ingredient.Deleted)
                return 0;

            // Stock 10, quantity 3, waste 10%: consumption 3.3, so 10 / 3.3 = 3.03, floored to 3.
            // Negative stock is clamped to 0 below.
            var unitsOnHand = (int)Math.Floor(ingredient.StockQuantity / consumption);
            producible = Math.Min(producible, Math.Max(unitsOnHand, 0));
        }

        // If every component was skipped, the int.MaxValue starting value is returned as 0.
        return producible == int.MaxValue ? 0 : producible;
    }

    public virtual async Task<decimal> CalculateRollupCostAsync(int recipeId)
    {
        var components = await GetComponentsByRecipeIdAsync(recipeId);

        if (components.Count == 0)
            return 0;

        var total = 0m;

        foreach (var component in components)
        {
            var ingredient = await productRepository.GetByIdAsync(component.ComponentProductId, cache => default);

            // Unlike the producible count, cost simply leaves out missing or deleted ingredients.
            if (ingredient is null || ingredient.Deleted)
                continue;

            // Cost 2.00, quantity 3, waste 10%: 2.00 × 3.3 = 6.60 added to the total.
            total += ingredient.ProductCost * ConsumptionPerUnit(component);
        }

        return total;
    }

    /// <summary>
    /// Walks the recipes reachable from the candidate components and reports
    /// whether the finished product is among them, which would form a cycle.
    /// </summary>
    public virtual async Task<bool> WouldCreateCycleAsync(int finishedProductId, IEnumerable<int> componentProductIds)
    {
        // Non-positive ids and duplicates are dropped before the walk starts.
        var toVisit = new Stack<int>(componentProductIds.Where(id => id > 0).Distinct());
        var visited = new HashSet<int>();

        while (toVisit.Count > 0)
        {
            var currentProductId = toVisit.Pop();

            // Finding the finished product anywhere downstream means a cycle, so true is returned
            // at once.
            if (currentProductId == finishedProductId)
                return true;

            if (!visited.Add(currentProductId))
                continue;

            // Inactive recipes are found here too, so they also count toward cycles.
            var recipe = await GetRecipeByFinishedProductIdAsync(currentProductId);

            if (recipe is null)
                continue;

            var childIds = await componentRepository.Table
                .Where(c => c.ProductRecipeId == recipe.Id)
                .Select(c => c.ComponentProductId)
                .ToListAsync();

            foreach (var childId in childIds)
            {
                // Only unvisited positive ids are pushed, which keeps the walk finite when the
                // graph already has loops.
                if (childId > 0 && !visited.Contains(childId))
                    toVisit.Push(childId);
            }
        }

        return false;
    }

    private static decimal ConsumptionPerUnit(RecipeComponent component)
    {
        // A negative waste value counts as 0. Quantity 2 with waste 25 gives 2 × 1.25 = 2.5.
        var waste = component.WastePercent > 0 ? component.WastePercent : 0;
        return component.Quantity * (1 + waste / 100m);
    }
}
