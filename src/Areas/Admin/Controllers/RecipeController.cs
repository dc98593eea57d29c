/*
 * Admin controller for recipe (bill of materials) management: it lists recipes through the model
 * factory, creates and edits them, deletes them, serves a product picker search and runs
 * production. The Create and Edit posts share one pipeline. First they check that no other recipe
 * exists for the finished product, then they run ValidateRecipeGraphAsync, both adding errors to
 * ModelState. Next they apply the trial activation lock, and finally they save the recipe before
 * SaveComponentsAsync rewrites its component rows. Production goes to the production service under
 * its own permission and always returns to the recipe's edit page.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.BomInventory.Areas.Admin.Factories;
using Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes;
using Nop.Plugin.Misc.BomInventory.Domain;
using Nop.Plugin.Misc.BomInventory.Licensing;
using Nop.Plugin.Misc.BomInventory.Services;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Controllers;

[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class RecipeController : BasePluginController
{
    #region Fields

    /// <summary>
    /// Consulted on Create and Edit posts to decide whether a recipe may be saved as active under
    /// the trial quota for the current store scope.
    /// </summary>
    private readonly IBomInventoryLicenseService _licenseService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IProductRecipeService _recipeService;
    private readonly IProductService _productService;
    private readonly IRecipeModelFactory _recipeModelFactory;
    private readonly IRecipeProductionService _productionService;
    private readonly IStoreContext _storeContext;

    #endregion

    #region Ctor

    public RecipeController(IBomInventoryLicenseService licenseService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IProductRecipeService recipeService,
        IProductService productService,
        IRecipeModelFactory recipeModelFactory,
        IRecipeProductionService productionService,
        IStoreContext storeContext)
    {
        _licenseService = licenseService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _recipeService = recipeService;
        _productService = productService;
        _recipeModelFactory = recipeModelFactory;
        _productionService = productionService;
        _storeContext = storeContext;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Validates the recipe graph against self-reference, duplicates, and circular reference. Adds
    /// model errors on failure.
    /// </summary>
    /// <param name="model">The posted recipe model</param>
    /// <returns>True when the recipe graph is valid</returns>
    private async Task<bool> ValidateRecipeGraphAsync(RecipeModel model)
    {
        // All three checks below run even after one fails, so the admin sees every graph error at
        // once rather than one per post.
        var valid = true;

        // Rows with no product chosen (ComponentProductId 0 or less) are blank grid lines and take
        // no part in any check.
        var componentIds = model.Components
            .Where(c => c.ComponentProductId > 0)
            .Select(c => c.ComponentProductId)
            .ToList();

        if (componentIds.Any(id => id == model.FinishedProductId))
        {
            ModelState.AddModelError(string.Empty,
                await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Validation.SelfReference"));
            valid = false;
        }

        // Duplicates are found by comparing counts: posted products 5, 7, 5 give 3 ids but 2
        // distinct ones, so the duplicate error is added.
        if (componentIds.Count != componentIds.Distinct().Count())
        {
            ModelState.AddModelError(string.Empty,
                await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Validation.DuplicateComponent"));
            valid = false;
        }

        // The service cycle check is skipped when no products are chosen, so a recipe with an
        // empty component list always passes it.
        if (componentIds.Count > 0 &&
            await _recipeService.WouldCreateCycleAsync(model.FinishedProductId, componentIds))
        {
            ModelState.AddModelError(string.Empty,
                await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Validation.CircularReference"));
            valid = false;
        }

        return valid;
    }

    /// <summary>
    /// Replaces the component rows of a recipe with the posted components by rebuilding the set:
    /// retained rows keep their state (including the remainder accumulator) while changed rows are
    /// updated and rows that no longer posted are deleted.
    /// </summary>
    /// <param name="recipeId">The recipe identifier</param>
    /// <param name="model">The posted recipe model</param>
    private async Task SaveComponentsAsync(int recipeId, RecipeModel model)
    {
        var existing = await _recipeService.GetComponentsByRecipeIdAsync(recipeId);
        // Rows posted with an Id are treated as kept; every stored row whose Id is absent from
        // this set is deleted before the updates and inserts below.
        var postedIds = model.Components.Where(c => c.Id > 0).Select(c => c.Id).ToHashSet();

        foreach (var component in existing.Where(c => !postedIds.Contains(c.Id)))
            await _recipeService.DeleteComponentAsync(component);

        var order = 0;
        // DisplayOrder follows posted order but counts only rows with a product, so rows A, blank,
        // B get orders 1 and 2.
        foreach (var componentModel in model.Components.Where(c => c.ComponentProductId > 0))
        {
            order++;

            // A posted row with an Id but no product is neither deleted above nor updated here, so
            // the stored row stays unchanged.
            if (componentModel.Id > 0)
            {
                var component = existing.FirstOrDefault(c => c.Id == componentModel.Id);
                // An Id that is not among this recipe's stored rows is ignored, so a posted Id can
                // never update another recipe's component.
                if (component is null)
                    continue;

                // RemainderAccumulator is not assigned here, so an edited row keeps its
                // accumulated remainder while its quantity or waste percent changes.
                component.ComponentProductId = componentModel.ComponentProductId;
                component.Quantity = componentModel.Quantity;
                component.WastePercent = componentModel.WastePercent;
                component.DisplayOrder = order;
                await _recipeService.UpdateComponentAsync(component);
            }
            else
            {
                // New rows start with a zero remainder accumulator.
                await _recipeService.InsertComponentAsync(new RecipeComponent
                {
                    ProductRecipeId = recipeId,
                    ComponentProductId = componentModel.ComponentProductId,
                    Quantity = componentModel.Quantity,
                    WastePercent = componentModel.WastePercent,
                    RemainderAccumulator = 0M,
                    DisplayOrder = order
                });
            }
        }
    }

    #endregion

    #region Methods

    [CheckPermission("Misc.BomInventory.ManageRecipes")]
    public virtual async Task<IActionResult> List()
    {
        var model = await _recipeModelFactory.PrepareRecipeSearchModelAsync(new RecipeSearchModel());

        return View(BomInventoryDefaults.AdminView("Recipe", "List"), model);
    }

    [HttpPost]
    [CheckPermission("Misc.BomInventory.ManageRecipes")]
    public virtual async Task<IActionResult> RecipeList(RecipeSearchModel searchModel)
    {
        // Returns the grid page as JSON for the list grid's post request.
        var model = await _recipeModelFactory.PrepareRecipeGridModelAsync(searchModel);

        return Json(model);
    }

    [CheckPermission("Misc.BomInventory.ManageRecipes")]
    public virtual async Task<IActionResult> Create(int productId = 0)
    {
        // A productId of 0 leaves the finished product unselected; any other value pre-selects
        // that product on the create form.
        var model = await _recipeModelFactory.PrepareRecipeModelAsync(null, null, productId);

        return View(BomInventoryDefaults.AdminView("Recipe", "Create"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission("Misc.BomInventory.ManageRecipes")]
    public virtual async Task<IActionResult> Create(RecipeModel model, bool continueEditing)
    {
        // Each finished product may have one recipe, active or not, so a second recipe for the
        // same product is rejected.
        if (await _recipeService.GetRecipeByFinishedProductIdAsync(model.FinishedProductId) is not null)
        {
            ModelState.AddModelError(string.Empty,
                await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Validation.RecipeExists"));
        }

        // Graph validation runs first so its errors are added even when the duplicate-recipe error
        // already made ModelState invalid.
        if (!await ValidateRecipeGraphAsync(model) || !ModelState.IsValid)
        {
            // Passing the posted model back keeps what the admin entered while the factory refills
            // the lookups.
            model = await _recipeModelFactory.PrepareRecipeModelAsync(model, null);

            return View(BomInventoryDefaults.AdminView("Recipe", "Create"), model);
        }

        // When the trial quota locks activation, the recipe is still saved but forced inactive,
        // with a warning that shows the quota number.
        if (model.Active)
        {
            var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            if (await _licenseService.IsRecipeActivationLockedAsync(storeId))
            {
                _notificationService.WarningNotification(string.Format(
                    await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Trial.RecipeQuotaReached"),
                    BomInventoryLicenseDefaults.TrialActiveRecipeQuota));
                model.Active = false;
            }
        }

        var recipe = new ProductRecipe
        {
            FinishedProductId = model.FinishedProductId,
            Active = model.Active,
            DeductionModeId = model.DeductionModeId,
            StoreId = 0,
            Notes = model.Notes,
            CreatedOnUtc = DateTime.UtcNow,
            UpdatedOnUtc = DateTime.UtcNow
        };

        // Components are saved after the insert because each new row references recipe.Id.
        await _recipeService.InsertRecipeAsync(recipe);
        await SaveComponentsAsync(recipe.Id, model);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Created"));

        // continueEditing is true when the form was posted by the save-continue button; the admin
        // then lands on the new recipe's edit page.
        return continueEditing
            ? RedirectToAction("Edit", new { id = recipe.Id })
            : RedirectToAction("List");
    }

    [CheckPermission("Misc.BomInventory.ManageRecipes")]
    public virtual async Task<IActionResult> Edit(int id)
    {
        var recipe = await _recipeService.GetRecipeByIdAsync(id);
        // An unknown id sends the admin back to the list instead of showing an error page.
        if (recipe is null)
            return RedirectToAction("List");

        var model = await _recipeModelFactory.PrepareRecipeModelAsync(null, recipe);

        return View(BomInventoryDefaults.AdminView("Recipe", "Edit"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission("Misc.BomInventory.ManageRecipes")]
    public virtual async Task<IActionResult> Edit(RecipeModel model, bool continueEditing)
    {
        var recipe = await _recipeService.GetRecipeByIdAsync(model.Id);
        if (recipe is null)
            return RedirectToAction("List");

        var existingRecipe = await _recipeService.GetRecipeByFinishedProductIdAsync(model.FinishedProductId);
        // A match on the recipe being edited is allowed, so saving without changing the finished
        // product does not trip the duplicate check.
        if (existingRecipe is not null && existingRecipe.Id != recipe.Id)
        {
            ModelState.AddModelError(string.Empty,
                await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Validation.RecipeExists"));
        }

        if (!await ValidateRecipeGraphAsync(model) || !ModelState.IsValid)
        {
            model = await _recipeModelFactory.PrepareRecipeModelAsync(model, recipe);

            return View(BomInventoryDefaults.AdminView("Recipe", "Edit"), model);
        }

        // The quota is checked only when an inactive recipe is being switched on; a recipe that is
        // already active stays active even when the quota is reached.
        if (model.Active && !recipe.Active)
        {
            var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            if (await _licenseService.IsRecipeActivationLockedAsync(storeId))
            {
                _notificationService.WarningNotification(string.Format(
                    await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Trial.RecipeQuotaReached"),
                    BomInventoryLicenseDefaults.TrialActiveRecipeQuota));
                model.Active = false;
            }
        }

        // The recipe row is updated before its components, and both use the values after the quota
        // check may have cleared Active.
        recipe.FinishedProductId = model.FinishedProductId;
        recipe.Active = model.Active;
        recipe.DeductionModeId = model.DeductionModeId;
        recipe.Notes = model.Notes;
        recipe.UpdatedOnUtc = DateTime.UtcNow;
        await _recipeService.UpdateRecipeAsync(recipe);
        await SaveComponentsAsync(recipe.Id, model);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Updated"));

        return continueEditing
            ? RedirectToAction("Edit", new { id = recipe.Id })
            : RedirectToAction("List");
    }

    [HttpPost]
    [CheckPermission("Misc.BomInventory.ManageRecipes")]
    public virtual async Task<IActionResult> Delete(int id)
    {
        var recipe = await _recipeService.GetRecipeByIdAsync(id);
        // Deleting an id that no longer exists is silent and still redirects to the list.
        if (recipe is not null)
        {
            await _recipeService.DeleteRecipeAsync(recipe);

            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Deleted"));
        }

        return RedirectToAction("List");
    }

    [HttpGet]
    [CheckPermission("Misc.BomInventory.ManageRecipes")]
    public virtual async Task<IActionResult> ProductSearch(string term)
    {
        // Searches from the first page with at most 20 matches and includes hidden products, so
        // unpublished items can still be chosen as components.
        var products = await _productService.SearchProductsAsync(0, 20, keywords: term, showHidden: true);

        // Only the fields the picker needs are projected, including stock and cost for display
        // beside each match.
        var result = products.Select(product => new
        {
            product.Id,
            product.Name,
            product.Sku,
            product.StockQuantity,
            product.ProductCost
        });

        return Json(result);
    }

    [HttpPost]
    [CheckPermission("Misc.BomInventory.RunProduction")]
    public virtual async Task<IActionResult> Produce(ProductionModel model)
    {
        var result = await _productionService.ProduceAsync(model.RecipeId, model.Quantity);

        if (result.Success)
        {
            _notificationService.SuccessNotification(string.Format(
                await _localizationService.GetResourceAsync("Plugins.Misc.BomInventory.Production.Success"),
                result.Quantity));
        }
        else
        {
            // On failure the service's resource key is localized, so every failure reason needs a
            // matching locale resource.
            _notificationService.ErrorNotification(
                await _localizationService.GetResourceAsync(result.ErrorResourceKey));
        }

        // Both outcomes return to the recipe's edit page, where the notification is shown.
        return RedirectToAction("Edit", new { id = model.RecipeId });
    }

    #endregion
}
