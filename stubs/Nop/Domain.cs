// Stand-in for nopCommerce 4.80's domain entities and settings (Nop.Core.Domain.*): the members the plugin and the example host use; own code.
using Nop.Core.Configuration;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;

namespace Nop.Core.Domain.Catalog
{
    public enum ProductType { SimpleProduct = 5, GroupedProduct = 10 }

    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public string Sku { get; set; }
        /// <summary>
        /// A new Product is a SimpleProduct in this stub, whereas in nopCommerce the type is read
        /// from an int id that starts at 0, which matches no ProductType member.
        /// </summary>
        public ProductType ProductType { get; set; } = ProductType.SimpleProduct;
        public int ParentGroupedProductId { get; set; }
        public decimal Price { get; set; }
        public bool IsShipEnabled { get; set; }
        public bool IsRecurring { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string ZipPostalCode { get; set; }
        public int? CountryId { get; set; }
        public int? StateProvinceId { get; set; }
    }

    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public int? BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
    }

    public static class NopCustomerDefaults
    {
        public static string SelectedPaymentMethodAttribute => "SelectedPaymentMethod";
        public static string CheckoutAttributes => "CheckoutAttributes";
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Currency : BaseEntity
    {
        public string CurrencyCode { get; set; }
    }

    public class CurrencySettings : ISettings
    {
        public int PrimaryStoreCurrencyId { get; set; }
    }

    public class Country : BaseEntity
    {
        public string TwoLetterIsoCode { get; set; }
    }

    public class StateProvince : BaseEntity
    {
        public string Abbreviation { get; set; }
    }
}

namespace Nop.Core.Domain.Discounts
{
    public class Discount : BaseEntity
    {
        public string Name { get; set; }
        public decimal DiscountAmount { get; set; }
    }

    public class DiscountUsageHistory : BaseEntity
    {
        public int DiscountId { get; set; }
        public int OrderId { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class LocaleStringResource : BaseEntity
    {
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public enum ShoppingCartType { ShoppingCart = 1, Wishlist = 2 }

    public enum OrderStatus { Pending = 10, Processing = 20, Complete = 30, Cancelled = 40 }

    public class Order : BaseEntity
    {
        public Guid OrderGuid { get; set; }
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public int BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public ShippingStatus ShippingStatus { get; set; }
        public string CheckoutAttributesXml { get; set; }
        public decimal OrderSubtotalExclTax { get; set; }
        public decimal OrderShippingExclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeExclTax { get; set; }
        public decimal OrderTax { get; set; }
        public decimal OrderDiscount { get; set; }
        public decimal OrderTotal { get; set; }
        public decimal RefundedAmount { get; set; }
        public string AuthorizationTransactionId { get; set; }
        public string CaptureTransactionId { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPriceExclTax { get; set; }
    }

    public class OrderNote : BaseEntity
    {
        public int OrderId { get; set; }
        public string Note { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ShoppingCartItem : BaseEntity
    {
        public int CustomerId { get; set; }
        public int StoreId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// A new item is a ShoppingCart item in this stub, whereas in nopCommerce the type is read
        /// from an int id that starts at 0, which matches neither member.
        /// </summary>
        public ShoppingCartType ShoppingCartType { get; set; } = ShoppingCartType.ShoppingCart;
    }

    public class CheckoutAttribute : BaseEntity
    {
        public string Name { get; set; }
    }

    public class CheckoutAttributeValue : BaseEntity
    {
        public int AttributeId { get; set; }
        public string Name { get; set; }
        public decimal PriceAdjustment { get; set; }
    }

    public class OrderSettings : ISettings
    {
        public bool TermsOfServiceOnOrderConfirmPage { get; set; }
    }
}

namespace Nop.Core.Domain.Payments
{
    public enum PaymentStatus { Pending = 10, Authorized = 20, Paid = 30, PartiallyRefunded = 35, Refunded = 40, Voided = 50 }

    public class PaymentSettings : ISettings
    {
        public List<string> ActivePaymentMethodSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Shipping
{
    /// <summary>
    /// Only two statuses are declared in this stub; nopCommerce's enum also has PartiallyShipped,
    /// Shipped and Delivered.
    /// </summary>
    public enum ShippingStatus { ShippingNotRequired = 10, NotYetShipped = 20 }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace Nop.Core.Domain.Tax
{
    public enum TaxDisplayType { IncludingTax = 0, ExcludingTax = 10 }

    public class TaxSettings : ISettings
    {
        public bool ForceTaxExclusionFromOrderSubtotal { get; set; }
    }
}
