using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes;

/// <summary>
/// Represents the recipe search model.
/// </summary>
public record RecipeSearchModel : BaseSearchModel
{
    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="RecipeSearchModel"/> class.
    /// </summary>
    public RecipeSearchModel()
    {
        // Starts empty so binding and the view never meet a null list.
        // PrepareRecipeSearchModelAsync replaces it with three options: 0 for all, 1 for active
        // only and 2 for inactive only. SearchActiveId carries the chosen value back to the grid
        // query.
        AvailableActiveOptions = [];
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the finished product name search filter.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.BomInventory.List.SearchProductName")]
    public string? SearchProductName { get; set; }

    /// <summary>
    /// Gets or sets the active status search filter.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.BomInventory.List.SearchActive")]
    public int SearchActiveId { get; set; }

    /// <summary>
    /// Gets or sets the available active status options.
    /// </summary>
    public IList<SelectListItem> AvailableActiveOptions { get; set; }

    /// <summary>
    /// Gets or sets whether the trial recipe cap has been reached.
    /// </summary>
    public bool TrialCapReached { get; set; }

    /// <summary>
    /// Gets or sets whether this is a trial installation.
    /// </summary>
    public bool IsTrial { get; set; }

    /// <summary>
    /// Gets or sets the trial usage counter (recipes used).
    /// </summary>
    public int TrialUsed { get; set; }

    /// <summary>
    /// Gets or sets the trial quota (recipes limit).
    /// </summary>
    public int TrialQuota { get; set; }

    /// <summary>
    /// Gets or sets whether the product consumption hook is currently active.
    /// </summary>
    public bool HookActive { get; set; }

    /// <summary>
    /// Gets or sets the resolved name of the product service type.
    /// </summary>
    public string ResolvedProductServiceType { get; set; }

    #endregion
}
