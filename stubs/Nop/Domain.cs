// Stand-in for nopCommerce's domain (Nop.Core.Domain): the entities and settings that the plugin and the
// stand-in host use, with the members they call. Entities used only as a generic argument stay empty.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Catalog
{
    public enum ManageInventoryMethod
    {
        DontManageStock = 0,
        ManageStock = 1,
        ManageStockByAttributes = 2
    }

    /// <summary>
    /// nopCommerce's Product implements ISoftDeletedEntity and this one does not, so the
    /// repository's DeleteAsync removes its row rather than setting Deleted.
    /// </summary>
    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public string Sku { get; set; }
        public int StockQuantity { get; set; }
        public int MinStockQuantity { get; set; }
        public decimal ProductCost { get; set; }
        public int ManageInventoryMethodId { get; set; }
        public bool Deleted { get; set; }

        public ManageInventoryMethod ManageInventoryMethod
        {
            get => (ManageInventoryMethod)ManageInventoryMethodId;
            set => ManageInventoryMethodId = (int)value;
        }
    }

    public class StockQuantityHistory : BaseEntity
    {
        public int ProductId { get; set; }
        public int QuantityAdjustment { get; set; }
        public int StockQuantity { get; set; }
        public string Message { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class CatalogSettings : ISettings { }
    public class Category : BaseEntity { }
    public class CrossSellProduct : BaseEntity { }
    public class Manufacturer : BaseEntity { }
    public class ProductAttributeCombination : BaseEntity { }
    public class ProductAttributeMapping : BaseEntity { }
    public class ProductCategory : BaseEntity { }
    public class ProductManufacturer : BaseEntity { }
    public class ProductPicture : BaseEntity { }
    public class ProductProductTagMapping : BaseEntity { }
    public class ProductReview : BaseEntity { }
    public class ProductReviewHelpfulness : BaseEntity { }
    public class ProductSpecificationAttribute : BaseEntity { }
    public class ProductTag : BaseEntity { }
    public class ProductVideo : BaseEntity { }
    public class ProductWarehouseInventory : BaseEntity { }
    public class RelatedProduct : BaseEntity { }
    public class TierPrice : BaseEntity { }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public string UniqueSeoCode { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }

    public class LocalizationSettings : ISettings
    {
        public int DefaultAdminLanguageId { get; set; }
    }

    public class LocalizedProperty : BaseEntity { }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string Hosts { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.ScheduleTasks
{
    public class ScheduleTask : BaseEntity
    {
        public string Name { get; set; }
        public int Seconds { get; set; }
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
        public DateTime? LastEnabledUtc { get; set; }
        public DateTime? LastStartUtc { get; set; }
        public DateTime? LastEndUtc { get; set; }
        public DateTime? LastSuccessUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    public class PermissionRecord : BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string Category { get; set; }

        /// <summary>The customer roles granted the permission, comma separated.</summary>
        public string CustomerRoles { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public static class NopCustomerDefaults
    {
        public const string AdministratorsRoleName = "Administrators";
    }
}

namespace Nop.Core.Domain.Common
{
    public class CommonSettings : ISettings { }
}

namespace Nop.Core.Domain.Discounts
{
    public class DiscountProductMapping : BaseEntity { }
}

namespace Nop.Core.Domain.Shipping
{
    public class Shipment : BaseEntity { }
}

namespace Nop.Services.Plugins
{
    /// <summary>The installed plugins with their versions (nopCommerce keeps them in App_Data/plugins.json).</summary>
    public class InstalledPlugin : Nop.Core.BaseEntity
    {
        public string SystemName { get; set; }
        public string Version { get; set; }
    }
}
