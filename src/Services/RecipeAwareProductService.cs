using System.Threading;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Common;
using Nop.Core.Caching;
using Nop.Plugin.Misc.BomInventory.Domain;
using Nop.Services.Catalog;
using Nop.Services.Security;
using Nop.Services.Customers;
using Nop.Services.Shipping.Date;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Data;
using Nop.Core;
using System;
using Nop.Services.Logging;

namespace Nop.Plugin.Misc.BomInventory.Services;

/// <summary>
/// Replaces <see cref="IProductService"/>. Overrides
/// <see cref="IProductService.AdjustInventoryAsync(Product, int, string, string)"/>: on a
/// non-zero change of a product with an active <c>AssembleOnSale</c> recipe, the finished
/// good's own stock is adjusted and the bill of materials is exploded into its components
/// (with waste percentage inflation); every component row carries the recipe note.
/// With the plugin disabled or without such a recipe the call passes straight to the base
/// implementation; the switch is read before any recipe lookup.
/// </summary>
/// <remarks>
/// <see cref="RecipeProductionService"/> wraps its finished-good add in
/// <see cref="RunWithoutRecipeAsync"/> so this override passes it through. The marker is an
/// AsyncLocal: it flows across awaits and is isolated per async flow.
/// </remarks>
public class RecipeAwareProductService : ProductService
{
    #region Fields

    private readonly IProductRecipeService _recipeService;
    private readonly IRepository<RecipeComponent> _componentRepository;
    private readonly BomInventorySettings _bomSettings;
    private readonly ILogger _bomLogger;

    /// <summary>
    /// Explosion marker: while set, <see cref="AdjustInventoryAsync"/> passes straight through
    /// to the base implementation instead of exploding a recipe.
    /// </summary>
    private static readonly AsyncLocal<bool> _inRecipeScope = new AsyncLocal<bool>();

    #endregion

    #region Ctor

    /// <summary>
    /// Takes the base service's full dependency list, plus the four used for recipes.
    /// </summary>
    public RecipeAwareProductService(CatalogSettings catalogSettings,
        CommonSettings commonSettings,
        IAclService aclService,
        ICustomerService customerService,
        IDateRangeService dateRangeService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        IProductAttributeParser productAttributeParser,
        IProductAttributeService productAttributeService,
        IRepository<Category> categoryRepository,
        IRepository<CrossSellProduct> crossSellProductRepository,
        IRepository<DiscountProductMapping> discountProductMappingRepository,
        IRepository<LocalizedProperty> localizedPropertyRepository,
        IRepository<Manufacturer> manufacturerRepository,
        IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductAttributeMapping> productAttributeMappingRepository,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<ProductManufacturer> productManufacturerRepository,
        IRepository<ProductPicture> productPictureRepository,
        IRepository<ProductProductTagMapping> productTagMappingRepository,
        IRepository<ProductReview> productReviewRepository,
        IRepository<ProductReviewHelpfulness> productReviewHelpfulnessRepository,
        IRepository<ProductSpecificationAttribute> productSpecificationAttributeRepository,
        IRepository<ProductTag> productTagRepository,
        IRepository<ProductVideo> productVideoRepository,
        IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository,
        IRepository<RelatedProduct> relatedProductRepository,
        IRepository<Shipment> shipmentRepository,
        IRepository<StockQuantityHistory> stockQuantityHistoryRepository,
        IRepository<TierPrice> tierPriceRepository,
        ISearchPluginManager searchPluginManager,
        IStaticCacheManager staticCacheManager,
        IStoreService storeService,
        IVendorService vendorService,
        IStoreMappingService storeMappingService,
        IWorkContext workContext,
        LocalizationSettings localizationSettings,
        IProductRecipeService recipeService,
        IRepository<RecipeComponent> componentRepository,
        BomInventorySettings bomSettings,
        ILogger bomLogger)
        : base(catalogSettings, commonSettings, aclService, customerService, dateRangeService,
            languageService, localizationService, productAttributeParser, productAttributeService,
            categoryRepository, crossSellProductRepository, discountProductMappingRepository,
            localizedPropertyRepository, manufacturerRepository, productRepository,
            productAttributeCombinationRepository, productAttributeMappingRepository,
            productCategoryRepository, productManufacturerRepository, productPictureRepository,
            productTagMappingRepository, productReviewRepository, productReviewHelpfulnessRepository,
            productSpecificationAttributeRepository, productTagRepository, productVideoRepository,
            productWarehouseInventoryRepository, relatedProductRepository, shipmentRepository,
            stockQuantityHistoryRepository, tierPriceRepository, searchPluginManager,
            staticCacheManager, storeService, vendorService, storeMappingService,
            workContext, localizationSettings)
    {
        _recipeService = recipeService;
        _componentRepository = componentRepository;
        _bomSettings = bomSettings;
        _bomLogger = bomLogger;
    }

    #endregion

    #region Recipe scope

    /// <summary>
    /// Runs <paramref name="action"/> with the explosion marker set, restoring the PREVIOUS
    /// value afterwards. Inventory adjustments made inside pass through
    /// <see cref="AdjustInventoryAsync"/> without exploding a recipe.
    /// </summary>
    public static async Task RunWithoutRecipeAsync(Func<Task> action)
    {
        // The prior value is saved so a nested call restores the outer scope instead of clearing
        // it.
        var previous = _inRecipeScope.Value;
        _inRecipeScope.Value = true;
        try
        {
            await action();
        }
        finally
        {
            _inRecipeScope.Value = previous;
        }
    }

    #endregion

    #region Override

    /// <summary>
    /// Deducts every component of the recipe for the given change. Exact-decimal multiply with
    /// a remainder accumulator: fractional parts carry to the next adjustment
    /// (see <see cref="RecipeComponent.RemainderAccumulator"/>).
    /// </summary>
    protected virtual async Task ExplodeRecipeAsync(ProductRecipe recipe, Product finishedProduct,
        int quantityToChange, string callerMessage)
    {
        // An empty recipe writes no component rows and builds no note.
        var components = await _recipeService.GetComponentsByRecipeIdAsync(recipe.Id);
        if (components.Count == 0)
            return;

        var recipeMessage = await BuildComponentMessageAsync(finishedProduct, callerMessage);

        foreach (var component in components)
        {
            var componentProduct = await GetProductByIdAsync(component.ComponentProductId);
            if (componentProduct == null || componentProduct.Deleted)
            {
                // Graceful skip (logged) — a component may have been soft-deleted since the
                // recipe was saved; the adjustment proceeds.
                await _bomLogger.WarningAsync(
                    $"BomInventory: recipe {recipe.Id} skips missing/deleted component product {component.ComponentProductId}.");
                continue;
            }

            // Negative waste is treated as zero.
            var waste = component.WastePercent > 0m ? component.WastePercent : 0m;
            // Example: a sale of 3 arrives as -3. With Quantity 0.5, waste 10% and remainder 0,
            // raw is -1.65, so -1 is applied and -0.65 is carried. The next such sale gives raw
            // -2.3, applies -2 and carries -0.3.
            var raw = quantityToChange * component.Quantity *
                (1m + waste / 100m) + component.RemainderAccumulator;
            // Truncation goes toward zero, so the carried remainder keeps the sign of raw, and
            // sales and returns offset each other.
            var applied = (int)Math.Truncate(raw);
            component.RemainderAccumulator = raw - applied;
            // Saved even when nothing is applied, so the carry is not lost. false skips publishing
            // an entity event.
            await _componentRepository.UpdateAsync(component, false);

            if (applied == 0)
                continue;

            // Adjust the component through the base implementation; the stock history row
            // carries the recipe note.
            await base.AdjustInventoryAsync(componentProduct, applied, string.Empty, recipeMessage);
        }
    }

    /// <summary>
    /// Builds the recipe-labelled component message from the localized note, which embeds the
    /// parent SKU (or name); any incoming caller message leads.
    /// </summary>
    private async Task<string> BuildComponentMessageAsync(Product finishedProduct, string callerMessage)
    {
        // Always uses the default admin language, so history notes read the same whoever triggered
        // the change.
        var languageId = _localizationSettings.DefaultAdminLanguageId;
        var template = await _localizationService.GetResourceAsync(
            "Plugins.Misc.BomInventory.StockHistory.RecipeNote", languageId);
        // An empty SKU falls back to the product name.
        var parentSku = !string.IsNullOrEmpty(finishedProduct.Sku)
            ? finishedProduct.Sku
            : finishedProduct.Name;
        var note = string.Format(template, parentSku);
        // The caller's message leads, e.g. "caller text — recipe note".
        return string.IsNullOrEmpty(callerMessage) ? note : callerMessage + " — " + note;
    }

    public override async Task AdjustInventoryAsync(Product product, int quantityToChange,
        string attributesXml = "", string message = "")
    {
        // Byte-exact pass-through for ZERO recipe queries when the master switch is off, the
        // re-entrant marker is set, there is no change to explode, or the product is null.
        if (_inRecipeScope.Value || !_bomSettings.Enabled ||
            quantityToChange == 0 || product == null)
        {
            // A null product reaches the base unchanged.
            await base.AdjustInventoryAsync(product, quantityToChange, attributesXml, message);
            return;
        }

        // Only active recipes are exploded, and only in AssembleOnSale mode.
        var recipe = await _recipeService.GetActiveRecipeByFinishedProductIdAsync(product.Id);
        if (recipe == null || recipe.DeductionMode != RecipeDeductionMode.AssembleOnSale)
        {
            // No recipe / not sale-deduct mode — base BYTE-EXACTLY (production mode explodes
            // via RecipeProductionService, never on the operator's plain adjustment).
            await base.AdjustInventoryAsync(product, quantityToChange, attributesXml, message);
            return;
        }

        // The finished good's OWN row, then the explosion — the marker is set for both.
        // Explosion exceptions propagate to the caller.
        _inRecipeScope.Value = true;
        try
        {
            // The finished good's row is written first, then its components. Components go through
            // the base directly, so a component's own recipe is never exploded.
            await base.AdjustInventoryAsync(product, quantityToChange, attributesXml, message);
            await ExplodeRecipeAsync(recipe, product, quantityToChange, message);
        }
        finally
        {
            // Cleared in finally, so a failed explosion does not leave this flow marked.
            _inRecipeScope.Value = false;
        }
    }

    #endregion
}
