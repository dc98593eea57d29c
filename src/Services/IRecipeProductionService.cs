namespace Nop.Plugin.Misc.BomInventory.Services;

/// <summary>
/// Transforms component stock into finished product stock on demand.
/// </summary>
public interface IRecipeProductionService
{
    /// <summary>
    /// Produces finished units of the recipe from component stock.
    /// </summary>
    /// <param name="recipeId">The recipe identifier</param>
    /// <param name="quantity">The quantity of finished units to produce</param>
    /// <returns>The production result</returns>
    Task<ProductionResult> ProduceAsync(int recipeId, int quantity);
}
