using Nop.Core;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Services;

/// <summary>
/// Manages product recipe and recipe component records.
/// </summary>
public interface IProductRecipeService
{
    /// <summary>
    /// Gets the recipe by identifier.
    /// </summary>
    /// <param name="recipeId">The recipe identifier</param>
    /// <returns>The recipe, or null when it does not exist</returns>
    Task<ProductRecipe> GetRecipeByIdAsync(int recipeId);

    /// <summary>
    /// Gets the single recipe for a finished product, active or not.
    /// </summary>
    /// <param name="finishedProductId">The finished product identifier</param>
    /// <returns>The recipe, or null when the product has no recipe</returns>
    Task<ProductRecipe> GetRecipeByFinishedProductIdAsync(int finishedProductId);

    /// <summary>
    /// Gets the active recipe for a finished product.
    /// </summary>
    /// <param name="finishedProductId">The finished product identifier</param>
    /// <returns>The active recipe, or null</returns>
    Task<ProductRecipe> GetActiveRecipeByFinishedProductIdAsync(int finishedProductId);

    /// <summary>
    /// Gets a page of recipes, optionally filtered by finished product name.
    /// </summary>
    /// <param name="finishedProductName">The finished product name filter</param>
    /// <param name="activeOnly">True to return only active recipes; false for only inactive; null for all</param>
    /// <param name="pageIndex">The page index</param>
    /// <param name="pageSize">The page size</param>
    /// <returns>The page of recipes</returns>
    Task<IPagedList<ProductRecipe>> GetAllRecipesAsync(string finishedProductName = null,
        bool? activeOnly = null, int pageIndex = 0, int pageSize = int.MaxValue);

    /// <summary>
    /// Inserts a recipe.
    /// </summary>
    /// <param name="recipe">The recipe</param>
    Task InsertRecipeAsync(ProductRecipe recipe);

    /// <summary>
    /// Updates a recipe.
    /// </summary>
    /// <param name="recipe">The recipe</param>
    Task UpdateRecipeAsync(ProductRecipe recipe);

    /// <summary>
    /// Deletes a recipe.
    /// </summary>
    /// <param name="recipe">The recipe</param>
    Task DeleteRecipeAsync(ProductRecipe recipe);

    /// <summary>
    /// Gets the components of a recipe.
    /// </summary>
    /// <param name="recipeId">The recipe identifier</param>
    /// <returns>The components</returns>
    Task<IList<RecipeComponent>> GetComponentsByRecipeIdAsync(int recipeId);

    /// <summary>
    /// Gets a recipe component by identifier.
    /// </summary>
    /// <param name="componentId">The component identifier</param>
    /// <returns>The component, or null when it does not exist</returns>
    Task<RecipeComponent> GetComponentByIdAsync(int componentId);

    /// <summary>
    /// Inserts a recipe component.
    /// </summary>
    /// <param name="component">The component</param>
    Task InsertComponentAsync(RecipeComponent component);

    /// <summary>
    /// Updates a recipe component.
    /// </summary>
    /// <param name="component">The component</param>
    Task UpdateComponentAsync(RecipeComponent component);

    /// <summary>
    /// Deletes a recipe component.
    /// </summary>
    /// <param name="component">The component</param>
    Task DeleteComponentAsync(RecipeComponent component);

    /// <summary>
    /// Calculates how many finished units can currently be produced from stock on hand.
    /// </summary>
    /// <param name="recipeId">The recipe identifier</param>
    /// <returns>The producible quantity</returns>
    Task<int> CalculateProducibleQuantityAsync(int recipeId);

    /// <summary>
    /// Calculates the unit roll-up cost of the recipe's components.
    /// </summary>
    /// <param name="recipeId">The recipe identifier</param>
    /// <returns>The unit roll-up cost</returns>
    Task<decimal> CalculateRollupCostAsync(int recipeId);

    /// <summary>
    /// Gets whether using the component products in the finished product's recipe would create a
    /// circular reference.
    /// </summary>
    /// <param name="finishedProductId">The finished product identifier</param>
    /// <param name="componentProductIds">The component product identifiers</param>
    /// <returns>True when the recipe graph would become invalid</returns>
    Task<bool> WouldCreateCycleAsync(int finishedProductId, IEnumerable<int> componentProductIds);
}
