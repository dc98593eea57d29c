/*
 * Builds the admin view models for product recipes: the search page, the paged grid rows, the
 * add/edit form and the summary panel on a product page. Each builder loads the recipe and its
 * components from IProductRecipeService, then looks up each referenced product through
 * IProductService for name, SKU, stock and cost. It asks the recipe service for producible
 * quantity and rollup cost. A component whose product is null or deleted is flagged as missing
 * instead of failing. Products are fetched one at a time, so every grid row adds several lookups.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Plugin.Misc.BomInventory.Areas.Admin.Models.Recipes;
using Nop.Plugin.Misc.BomInventory.Domain;
using Nop.Plugin.Misc.BomInventory.Licensing;
using Nop.Plugin.Misc.BomInventory.Services;
using Nop.Services.Catalog;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Web.Framework.Models.Extensions;

namespace Nop.Plugin.Misc.BomInventory.Areas.Admin.Factories;

public class RecipeModelFactory : IRecipeModelFactory
{
    #region Fields

    private readonly IBomInventoryLicenseService _licenseService;
    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly ILocalizationService _localizationService;
    private readonly IProductRecipeService _recipeService;
    private readonly IProductService _productService;
    private readonly IStoreContext _storeContext;

    #endregion

    #region Ctor

    public RecipeModelFactory(
        IBomInventoryLicenseService licenseService,
        IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        IProductRecipeService recipeService,
        IProductService productService,
        IStoreContext storeContext)
    {
        _licenseService = licenseService;
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _recipeService = recipeService;
        _productService = productService;
        _storeContext = storeContext;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Adds the plugin's resource prefix; for example "List.Active.All" becomes
    /// "Plugins.Misc.BomInventory.List.Active.All".
    /// </summary>
    private async Task<string> ResourceAsync(string key)
    {
        return await _localizationService.GetResourceAsync($"Plugins.Misc.BomInventory.{key}");
    }

    /// <summary>
    /// Only products using ManageStock can be low, and reaching the minimum counts; for example,
    /// stock 5 with minimum 5 is low, while products that are not managed or are managed by
    /// attributes never are.
    /// </summary>
    private static bool IsLowStock(Product product)
    {
        return product.ManageInventoryMethod == ManageInventoryMethod.ManageStock
            && product.StockQuantity <= product.MinStockQuantity;
    }

    /// <summary>
    /// The stored component fields are always copied, but the product display fields are filled
    /// only for a live product; otherwise they keep their defaults and IsMissing is true.
    /// </summary>
    private async Task<RecipeComponentModel> BuildComponentModelAsync(RecipeComponent component)
    {
        Product componentProduct = await _productService.GetProductByIdAsync(component.ComponentProductId);

        var model = new RecipeComponentModel
        {
            Id = component.Id,
            ComponentProductId = component.ComponentProductId,
            Quantity = component.Quantity,
            WastePercent = component.WastePercent,
            DisplayOrder = component.DisplayOrder,
            IsMissing = componentProduct == null || componentProduct.Deleted
        };

        if (componentProduct != null && !componentProduct.Deleted)
        {
            model.ComponentProductName = componentProduct.Name;
            model.ComponentSku = componentProduct.Sku;
            model.CurrentStock = componentProduct.StockQuantity;
            model.UnitCost = componentProduct.ProductCost;
            model.IsLowStock = IsLowStock(componentProduct);
        }

        return model;
    }

    #endregion

    #region List (search + grid)

    public virtual async Task<RecipeSearchModel> PrepareRecipeSearchModelAsync(RecipeSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel, nameof(searchModel));

        // The values 0, 1 and 2 must match the switch in PrepareRecipeGridModelAsync that turns
        // SearchActiveId into the active filter.
        searchModel.AvailableActiveOptions = new List<SelectListItem>
        {
            new() { Value = "0", Text = await ResourceAsync("List.Active.All") },
            new() { Value = "1", Text = await ResourceAsync("List.Active.ActiveOnly") },
            new() { Value = "2", Text = await ResourceAsync("List.Active.InactiveOnly") }
        };

        // evaluation-mode chrome
        int storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        BomInventoryLicenseStatus status = await _licenseService.GetStatusAsync();
        (int used, int quota) = await _licenseService.GetTrialUsageAsync(storeId);
        searchModel.IsTrial = status.IsEnforcementEnabled && !status.IsValid && !status.IsDevelopmentHost;
        searchModel.TrialUsed = used;
        searchModel.TrialQuota = quota;
        // Comes straight from the license service's activation lock and is independent of the
        // IsTrial formula above.
        searchModel.TrialCapReached = await _licenseService.IsRecipeActivationLockedAsync(storeId);

        // hook active = the resolved product service is the recipe-aware one
        searchModel.HookActive = _productService is RecipeAwareProductService;
        searchModel.ResolvedProductServiceType = _productService.GetType().Name;

        searchModel.SetGridPageSize();

        return searchModel;
    }

    public virtual async Task<RecipeGridModel> PrepareRecipeGridModelAsync(RecipeSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel, nameof(searchModel));

        // 1 filters to active and 2 to inactive; 0 or any other value gives null, which means no
        // filter.
        bool? active = searchModel.SearchActiveId switch
        {
            1 => true,
            2 => false,
            _ => null
        };

        // The grid's Page starts at 1 while pageIndex starts at 0, so Page 1 requests index 0.
        IPagedList<ProductRecipe> recipes = await _recipeService.GetAllRecipesAsync(
            finishedProductName: searchModel.SearchProductName,
            activeOnly: active,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);

        return await new RecipeGridModel().PrepareToGridAsync(searchModel, recipes, () =>
        {
            // Each row costs a finished-product lookup, a component query, component lookups until
            // the first missing one, and the producible and cost calculations.
            return recipes.SelectAwait(async recipe =>
            {
                Product finishedProduct = await _productService.GetProductByIdAsync(recipe.FinishedProductId);
                IList<RecipeComponent> components = await _recipeService.GetComponentsByRecipeIdAsync(recipe.Id);

                // The loop stops at the first missing component because the row only needs a flag,
                // not a count.
                bool hasMissing = false;
                foreach (RecipeComponent c in components)
                {
                    Product cp = await _productService.GetProductByIdAsync(c.ComponentProductId);
                    if (cp == null || cp.Deleted)
                    {
                        hasMissing = true;
                        break;
                    }
                }

                return new RecipeListModel.RecipeRow
                {
                    Id = recipe.Id,
                    FinishedProductId = recipe.FinishedProductId,
                    FinishedProductName = finishedProduct?.Name ?? $"#{recipe.FinishedProductId}",
                    FinishedProductSku = finishedProduct?.Sku,
                    Active = recipe.Active,
                    DeductionModeId = recipe.DeductionModeId,
                    ComponentCount = components.Count,
                    ProducibleQuantity = await _recipeService.CalculateProducibleQuantityAsync(recipe.Id),
                    RollupCost = await _recipeService.CalculateRollupCostAsync(recipe.Id),
                    HasMissingComponent = hasMissing,
                    UpdatedOn = (await _dateTimeHelper.ConvertToUserTimeAsync(recipe.UpdatedOnUtc, DateTimeKind.Utc)).ToString("g")
                };
            });
        });
    }

    #endregion

    #region Add / Edit

    /// <summary>
    /// Each value is the enum's integer as a string, so the posted DeductionModeId maps back onto
    /// RecipeDeductionMode.
    /// </summary>
    private async Task<IList<SelectListItem>> PrepareDeductionModeItemsAsync()
    {
        return new List<SelectListItem>
        {
            new() { Value = ((int)RecipeDeductionMode.AssembleOnSale).ToString(), Text = await ResourceAsync("Edit.DeductionMode.AssembleOnSale") },
            new() { Value = ((int)RecipeDeductionMode.ProduceAhead).ToString(), Text = await ResourceAsync("Edit.DeductionMode.ProduceAhead") }
        };
    }

    /// <summary>
    /// With a stored recipe, its data overwrites the model and the components are rebuilt. Without
    /// one, a null model gets defaults, while a posted model keeps its own values. A positive
    /// prefill id then sets the finished product.
    /// </summary>
    public virtual async Task<RecipeModel> PrepareRecipeModelAsync(RecipeModel model, ProductRecipe recipe, int prefillFinishedProductId = 0)
    {
        if (recipe != null)
        {
            model ??= new RecipeModel();
            model.Id = recipe.Id;
            model.FinishedProductId = recipe.FinishedProductId;
            model.Active = recipe.Active;
            model.DeductionModeId = recipe.DeductionModeId;
            model.Notes = recipe.Notes;
            model.CreatedOnUtc = recipe.CreatedOnUtc;
            model.UpdatedOnUtc = recipe.UpdatedOnUtc;

            IList<RecipeComponent> components = await _recipeService.GetComponentsByRecipeIdAsync(recipe.Id);
            model.Components = new List<RecipeComponentModel>();
            foreach (RecipeComponent c in components)
            {
                model.Components.Add(await BuildComponentModelAsync(c));
            }

            model.ProducibleQuantity = await _recipeService.CalculateProducibleQuantityAsync(recipe.Id);
            model.RollupCost = await _recipeService.CalculateRollupCostAsync(recipe.Id);
        }
        else
        {
            // Defaults apply only when no model was passed; a posted model keeps its Active and
            // DeductionModeId.
            model ??= new RecipeModel
            {
                Active = true,
                DeductionModeId = (int)RecipeDeductionMode.AssembleOnSale
            };

            // This also overrides the FinishedProductId of a posted model.
            if (prefillFinishedProductId > 0)
            {
                model.FinishedProductId = prefillFinishedProductId;
            }
        }

        model.AvailableDeductionModes = await PrepareDeductionModeItemsAsync();

        // The deleted flag is not checked here. Any inventory method other than DontManageStock,
        // including attribute-based tracking, counts as tracking its own stock.
        if (model.FinishedProductId > 0)
        {
            Product finished = await _productService.GetProductByIdAsync(model.FinishedProductId);
            if (finished != null)
            {
                model.FinishedProductName = finished.Name;
                model.FinishedProductSku = finished.Sku;
                model.FinishedProductCost = finished.ProductCost;
                model.FinishedProductTracksOwnStock = finished.ManageInventoryMethod != ManageInventoryMethod.DontManageStock;
            }
        }

        // resolve component display data; a missing component is rendered, never crashes
        foreach (RecipeComponentModel component in model.Components.Where(c => string.IsNullOrEmpty(c.ComponentProductName) && c.ComponentProductId > 0))
        {
            Product cp = await _productService.GetProductByIdAsync(component.ComponentProductId);
            if (cp == null || cp.Deleted)
            {
                component.IsMissing = true;
            }
            else
            {
                component.ComponentProductName = cp.Name;
                component.ComponentSku = cp.Sku;
                component.CurrentStock = cp.StockQuantity;
                component.UnitCost = cp.ProductCost;
                component.IsLowStock = IsLowStock(cp);
            }
        }

        return model;
    }

    #endregion

    #region Product panel

    /// <summary>
    /// With no recipe for the product, the model returns with HasRecipe false and every other field
    /// at its default.
    /// </summary>
    public virtual async Task<RecipeProductPanelModel> PrepareProductPanelModelAsync(int productId)
    {
        var model = new RecipeProductPanelModel { ProductId = productId };

        ProductRecipe recipe = await _recipeService.GetRecipeByFinishedProductIdAsync(productId);
        if (recipe == null)
        {
            return model;
        }

        model.HasRecipe = true;
        model.RecipeId = recipe.Id;
        model.Active = recipe.Active;
        model.DeductionModeId = recipe.DeductionModeId;

        IList<RecipeComponent> components = await _recipeService.GetComponentsByRecipeIdAsync(recipe.Id);
        model.ComponentCount = components.Count;
        foreach (RecipeComponent c in components)
        {
            Product cp = await _productService.GetProductByIdAsync(c.ComponentProductId);
            // A missing component is not also counted as low stock, so the two counters never
            // overlap.
            if (cp == null || cp.Deleted)
            {
                model.MissingComponentCount++;
            }
            else if (IsLowStock(cp))
            {
                model.LowStockComponentCount++;
            }
        }

        model.ProducibleQuantity = await _recipeService.CalculateProducibleQuantityAsync(recipe.Id);
        model.RollupCost = await _recipeService.CalculateRollupCostAsync(recipe.Id);

        Product finished = await _productService.GetProductByIdAsync(productId);
        if (finished != null)
        {
            model.FinishedProductCost = finished.ProductCost;
            // True only when the recipe is active, uses AssembleOnSale, and the finished product
            // manages its own stock; a ProduceAhead or inactive recipe never sets it.
            model.TracksOwnStockNote = recipe.Active && recipe.DeductionModeId == (int)RecipeDeductionMode.AssembleOnSale
                && finished.ManageInventoryMethod != ManageInventoryMethod.DontManageStock;
        }

        return model;
    }

    #endregion
}
