namespace Nop.Plugin.Misc.BomInventory.Licensing;

/// <summary>
/// Central gateway for license and trial quota facts.
/// </summary>
public interface IBomInventoryLicenseService
{
    /// <summary>
    /// Gets the current license or trial status for the store scope.
    /// </summary>
    /// <returns>A task containing the license status</returns>
    Task<BomInventoryLicenseStatus> GetStatusAsync();

    /// <summary>
    /// Gets whether activating a recipe is locked by the trial quota for the store.
    /// </summary>
    /// <param name="storeId">The store identifier</param>
    /// <returns>A task containing whether recipe activation should be locked for the store</returns>
    Task<bool> IsRecipeActivationLockedAsync(int storeId);

    /// <summary>
    /// Gets the active-recipe quota usage for the store.
    /// </summary>
    /// <param name="storeId">The store identifier</param>
    /// <returns>A task containing the used count and the allowed count</returns>
    Task<(int used, int allowed)> GetTrialUsageAsync(int storeId);

    /// <summary>
    /// Clears the cached license status.
    /// </summary>
    void InvalidateCache();
}
