// Stand-in for nopCommerce's Nop.Services: the services the plugin calls, doing their work on the stand-in's
// database. Written from the plugin's calls, not nopCommerce's own code.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using LinqToDB;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Shipping.Date;
using Nop.Services.Stores;
using Nop.Services.Vendors;

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, string keywords = null, bool showHidden = false);
        Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "");
    }

    public class ProductService : IProductService
    {
        protected readonly ILocalizationService _localizationService;
        protected readonly LocalizationSettings _localizationSettings;
        protected readonly IRepository<Product> _productRepository;
        protected readonly IRepository<StockQuantityHistory> _stockQuantityHistoryRepository;

        public ProductService(CatalogSettings catalogSettings,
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
            LocalizationSettings localizationSettings)
        {
            _localizationService = localizationService;
            _localizationSettings = localizationSettings;
            _productRepository = productRepository;
            _stockQuantityHistoryRepository = stockQuantityHistoryRepository;
        }

        public virtual Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

        /// <summary>
        /// showHidden is ignored in this stub, so unpublished products are returned as well.
        /// nopCommerce limits the search to published products unless showHidden is true.
        /// </summary>
        public virtual Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, string keywords = null, bool showHidden = false)
        {
            var term = keywords?.Trim().ToLower();
            return _productRepository.GetAllPagedAsync(query =>
            {
                query = query.Where(p => !p.Deleted);
                if (!string.IsNullOrEmpty(term))
                    query = query.Where(p => p.Name.ToLower().Contains(term) || p.Sku.ToLower().Contains(term));

                return query.OrderBy(p => p.Name);
            }, pageIndex, pageSize);
        }

        /// <summary>A product that manages stock changes its stock and gets a history row; any other is left as it is.</summary>
        public virtual async Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "")
        {
            ArgumentNullException.ThrowIfNull(product);

            if (quantityToChange == 0 || product.ManageInventoryMethod != ManageInventoryMethod.ManageStock)
                return;

            product.StockQuantity += quantityToChange;
            await _productRepository.UpdateAsync(product);
            await _stockQuantityHistoryRepository.InsertAsync(new StockQuantityHistory
            {
                ProductId = product.Id,
                QuantityAdjustment = quantityToChange,
                StockQuantity = product.StockQuantity,
                Message = message,
                CreatedOnUtc = DateTime.UtcNow
            });
        }
    }

    // collaborators of ProductService that none of the plugin's calls reach
    public interface IProductAttributeParser { }
    public interface IProductAttributeService { }
    public interface ISearchPluginManager { }
    public class ProductAttributeParser : IProductAttributeParser { }
    public class ProductAttributeService : IProductAttributeService { }
    public class SearchPluginManager : ISearchPluginManager { }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService { }
    public class CustomerService : ICustomerService { }
}

namespace Nop.Services.Shipping.Date
{
    public interface IDateRangeService { }
    public class DateRangeService : IDateRangeService { }
}

namespace Nop.Services.Vendors
{
    public interface IVendorService { }
    public class VendorService : IVendorService { }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<Store> GetStoreByIdAsync(int storeId);
    }

    public class StoreService(IRepository<Store> storeRepository) : IStoreService
    {
        public Task<Store> GetStoreByIdAsync(int storeId) => storeRepository.GetByIdAsync(storeId);
    }

    public interface IStoreMappingService { }
    public class StoreMappingService : IStoreMappingService { }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>A setting row per property, named "{type}.{property}" in lower case; a list is stored comma separated.</summary>
    public class SettingService(IRepository<Setting> settingRepository) : ISettingService
    {
        private static string Key(Type type, PropertyInfo property) => $"{type.Name}.{property.Name}".ToLowerInvariant();

        private static IEnumerable<PropertyInfo> Properties(Type type) => type.GetProperties().Where(p => p.CanRead && p.CanWrite);

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => (T)await LoadSettingAsync(typeof(T), storeId);

        public async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var rows = await settingRepository.Table.Where(s => s.StoreId == 0 || s.StoreId == storeId).ToListAsync();
            var settings = (ISettings)Activator.CreateInstance(type)!;
            foreach (var property in Properties(type))
            {
                var row = rows.Where(s => s.Name == Key(type, property)).OrderByDescending(s => s.StoreId).FirstOrDefault();
                if (row is not null)
                    property.SetValue(settings, property.PropertyType == typeof(List<string>)
                        ? row.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(row.Value));
            }

            return settings;
        }

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in Properties(typeof(T)))
                await SetSettingAsync(Key(typeof(T), property), property.GetValue(settings), storeId);
        }

        public async Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            var property = (PropertyInfo)((MemberExpression)keySelector.Body).Member;
            await SetSettingAsync(Key(typeof(T), property), property.GetValue(settings), storeId);
        }

        private async Task SetSettingAsync(string key, object value, int storeId)
        {
            var text = value is IEnumerable<string> list && value is not string
                ? string.Join(",", list)
                : TypeDescriptor.GetConverter(value?.GetType() ?? typeof(string)).ConvertToInvariantString(value) ?? string.Empty;
            var row = await settingRepository.Table.FirstOrDefaultAsync(s => s.Name == key && s.StoreId == storeId);
            if (row is null)
            {
                await settingRepository.InsertAsync(new Setting { Name = key, Value = text, StoreId = storeId });
                return;
            }

            row.Value = text;
            await settingRepository.UpdateAsync(row);
        }

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var keys = Properties(typeof(T)).Select(p => Key(typeof(T), p)).ToList();
            await settingRepository.Table.Where(s => keys.Contains(s.Name)).DeleteAsync();
        }

        /// <summary>Settings are read from the store at every load: there is no cache to clear.</summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false);
    }

    public class LanguageService(IRepository<Language> languageRepository) : ILanguageService
    {
        public async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false) => await languageRepository.Table
            .Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToListAsync();
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetResourceAsync(string resourceKey, int languageId);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
    }

    public class LocalizationService(IRepository<LocaleStringResource> resourceRepository, ILanguageService languageService,
        IWorkContext workContext) : ILocalizationService
    {
        public async Task<string> GetResourceAsync(string resourceKey) =>
            await GetResourceAsync(resourceKey, (await workContext.GetWorkingLanguageAsync())?.Id ?? 0);

        /// <summary>The resource's value in the language, or the key itself when there is none.</summary>
        public async Task<string> GetResourceAsync(string resourceKey, int languageId)
        {
            var name = resourceKey.Trim().ToLowerInvariant();
            var resource = await resourceRepository.Table
                .FirstOrDefaultAsync(r => r.LanguageId == languageId && r.ResourceName.ToLower() == name);
            return resource?.ResourceValue ?? resourceKey;
        }

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            var languageIds = languageId.HasValue
                ? [languageId.Value]
                : (await languageService.GetAllLanguagesAsync(true)).Select(l => l.Id).ToList();

            foreach (var id in languageIds)
            {
                var existing = (await resourceRepository.Table.Where(r => r.LanguageId == id).ToListAsync())
                    .ToLookup(r => r.ResourceName.ToLowerInvariant());
                foreach (var (name, value) in resources)
                {
                    var resource = existing[name.ToLowerInvariant()].FirstOrDefault();
                    if (resource is null)
                    {
                        await resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = id, ResourceName = name, ResourceValue = value });
                    }
                    else if (resource.ResourceValue != value)
                    {
                        resource.ResourceValue = value;
                        await resourceRepository.UpdateAsync(resource);
                    }
                }
            }
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
        {
            var prefix = resourceNamePrefix.ToLowerInvariant();
            await resourceRepository.Table
                .Where(r => r.ResourceName.ToLower().StartsWith(prefix) && (!languageId.HasValue || r.LanguageId == languageId))
                .DeleteAsync();
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task WarningAsync(string message, Exception exception = null);
        Task ErrorAsync(string message, Exception exception = null);
    }

    /// <summary>Writes to the host's log (nopCommerce keeps a Log table).</summary>
    public class DefaultLogger(ILogger<DefaultLogger> logger) : ILogger
    {
        public Task WarningAsync(string message, Exception exception = null)
        {
            logger.LogWarning(exception, "{Message}", message);
            return Task.CompletedTask;
        }

        public Task ErrorAsync(string message, Exception exception = null)
        {
            logger.LogError(exception, "{Message}", message);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Security
{
    public class PermissionConfig(string name, string systemName, string category, params string[] defaultCustomerRoles)
    {
        public string Name { get; } = name;
        public string SystemName { get; } = systemName;
        public string Category { get; } = category;
        public string[] DefaultCustomerRoles { get; } = defaultCustomerRoles;
    }

    public interface IPermissionConfigManager
    {
        IList<PermissionConfig> AllConfigs { get; }
    }

    public interface IPermissionService
    {
        Task InsertPermissionsAsync();
        Task DeletePermissionAsync(string permissionSystemName);
        Task<bool> AuthorizeAsync(string permissionSystemName);
    }

    /// <summary>The one signed-in customer is the administrator (sign-in is not rebuilt).</summary>
    public class PermissionService(IRepository<PermissionRecord> permissionRepository) : IPermissionService
    {
        public async Task InsertPermissionsAsync()
        {
            var configs = TypeFinder.FindClassesOfType(typeof(IPermissionConfigManager))
                .SelectMany(type => ((IPermissionConfigManager)Activator.CreateInstance(type)!).AllConfigs);
            foreach (var config in configs)
            {
                if (await permissionRepository.Table.AnyAsync(p => p.SystemName == config.SystemName))
                    continue;

                await permissionRepository.InsertAsync(new PermissionRecord
                {
                    Name = config.Name,
                    SystemName = config.SystemName,
                    Category = config.Category,
                    CustomerRoles = string.Join(",", config.DefaultCustomerRoles)
                });
            }
        }

        public async Task DeletePermissionAsync(string permissionSystemName) =>
            await permissionRepository.Table.Where(p => p.SystemName == permissionSystemName).DeleteAsync();

        public async Task<bool> AuthorizeAsync(string permissionSystemName)
        {
            var permission = await permissionRepository.Table.FirstOrDefaultAsync(p => p.SystemName == permissionSystemName);
            return permission?.CustomerRoles.Split(',').Contains(Nop.Core.Domain.Customers.NopCustomerDefaults.AdministratorsRoleName) == true;
        }
    }

    public interface IAclService { }
    public class AclService : IAclService { }
}

namespace Nop.Services.ScheduleTasks
{
    public interface IScheduleTask
    {
        Task ExecuteAsync();
    }

    public interface IScheduleTaskService
    {
        Task<ScheduleTask> GetTaskByIdAsync(int taskId);
        Task<ScheduleTask> GetTaskByTypeAsync(string type);
        Task<IList<ScheduleTask>> GetAllTasksAsync();
        Task InsertTaskAsync(ScheduleTask task);
        Task UpdateTaskAsync(ScheduleTask task);
        Task DeleteTaskAsync(ScheduleTask task);
    }

    public class ScheduleTaskService(IRepository<ScheduleTask> taskRepository) : IScheduleTaskService
    {
        public Task<ScheduleTask> GetTaskByIdAsync(int taskId) => taskRepository.GetByIdAsync(taskId);

        public async Task<ScheduleTask> GetTaskByTypeAsync(string type) =>
            await taskRepository.Table.FirstOrDefaultAsync(t => t.Type.Trim().ToLower() == type.Trim().ToLower());

        public async Task<IList<ScheduleTask>> GetAllTasksAsync() => await taskRepository.Table.OrderBy(t => t.Name).ToListAsync();

        public Task InsertTaskAsync(ScheduleTask task) => taskRepository.InsertAsync(task);

        public Task UpdateTaskAsync(ScheduleTask task) => taskRepository.UpdateAsync(task);

        public Task DeleteTaskAsync(ScheduleTask task) => taskRepository.DeleteAsync(task);
    }

    /// <summary>Runs a task: its stored type name resolved, built with its services, ExecuteAsync called.</summary>
    public class ScheduleTaskRunner(IServiceProvider serviceProvider, IScheduleTaskService taskService)
    {
        /// <summary>
        /// This stub doesn't check the task's Enabled flag and doesn't catch anything. A failing
        /// task's exception propagates, and the task row is never updated. nopCommerce's runner
        /// catches the exception, logs it, and still saves the task's end time.
        /// </summary>
        public async Task ExecuteAsync(ScheduleTask task)
        {
            var type = Type.GetType(task.Type) ?? throw new InvalidOperationException($"Type '{task.Type}' of task '{task.Name}' is not found");
            var instance = (IScheduleTask)ActivatorUtilities.CreateInstance(serviceProvider, type);
            task.LastStartUtc = DateTime.UtcNow;
            await instance.ExecuteAsync();
            task.LastEndUtc = task.LastSuccessUtc = DateTime.UtcNow;
            await taskService.UpdateTaskAsync(task);
        }
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
    }

    /// <summary>The user's time zone is the machine's.</summary>
    public class DateTimeHelper : IDateTimeHelper
    {
        public Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            Task.FromResult(DateTime.SpecifyKind(dt, sourceDateTimeKind).ToLocalTime());
    }
}

namespace Nop.Services.Messages
{
    public enum NotifyType
    {
        Success,
        Error,
        Warning
    }

    public record NotifyData(NotifyType Type, string Message);

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void WarningNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>Keeps the notifications in TempData, where the admin layout shows them.</summary>
    public class NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory) : INotificationService
    {
        public const string TempDataKey = "nop.notifications";

        public static List<NotifyData> Read(ITempDataDictionary tempData) => tempData[TempDataKey] is string json
            ? JsonSerializer.Deserialize<List<NotifyData>>(json)
            : [];

        private void Add(NotifyType type, string message)
        {
            var tempData = tempDataDictionaryFactory.GetTempData(httpContextAccessor.HttpContext);
            var list = Read(tempData);
            list.Add(new NotifyData(type, message));
            tempData[TempDataKey] = JsonSerializer.Serialize(list);
        }

        /// <summary>
        /// The encode argument is dropped in this stub, so NotifyData carries no encoding flag.
        /// nopCommerce stores that flag with the message so the view can encode it.
        /// </summary>
        public void SuccessNotification(string message, bool encode = true) => Add(NotifyType.Success, message);

        public void WarningNotification(string message, bool encode = true) => Add(NotifyType.Warning, message);

        public void ErrorNotification(string message, bool encode = true) => Add(NotifyType.Error, message);
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    public class EventPublisher(IServiceProvider serviceProvider) : IEventPublisher
    {
        /// <summary>
        /// In this stub, an exception from one consumer stops the loop, and later consumers never
        /// see the event. nopCommerce catches and logs each consumer's exception and goes on to the
        /// next.
        /// </summary>
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            foreach (var consumer in serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Nop.Services.Plugins.IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
        bool HideInWidgetList { get; }
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : Nop.Services.Plugins.IPlugin
    {
    }
}
