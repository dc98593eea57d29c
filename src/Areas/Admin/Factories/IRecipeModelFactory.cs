using Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes;
using Nop.Plugin.Misc.BomInventory.Domain;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Factories;

/// <summary>
/// Prepares view models for recipe management.
/// </summary>
public interface IRecipeModelFactory
{
    /// <summary>
    /// Prepares the recipe search model.
    /// </summary>
    /// <param name="searchModel">The search model</param>
    /// <returns>The search model</returns>
    Task<RecipeSearchModel> PrepareRecipeSearchModelAsync(RecipeSearchModel searchModel);

    /// <summary>
    /// Prepares the recipe list grid model.
    /// </summary>
    /// <param name="searchModel">The search model</param>
    /// <returns>The grid model</returns>
    Task<RecipeGridModel> PrepareRecipeGridModelAsync(RecipeSearchModel searchModel);

    /// <summary>
    /// Prepares the recipe edit model, populating lookups and (when editing) recipe state.
    /// </summary>
    /// <param name="model">An existing model to refresh, or null to create one</param>
    /// <param name="recipe">The recipe being edited, or null for create</param>
    /// <param name="prefillFinishedProductId">The product to pre-select when creating</param>
    /// <returns>The recipe model</returns>
    Task<RecipeModel> PrepareRecipeModelAsync(RecipeModel model, ProductRecipe recipe,
        int prefillFinishedProductId = 0);

    /// <summary>
    /// Prepares the producibility and production panel for a product edit page.
    /// </summary>
    /// <param name="productId">The finished product identifier</param>
    /// <returns>The panel model</returns>
    Task<RecipeProductPanelModel> PrepareProductPanelModelAsync(int productId);
}
