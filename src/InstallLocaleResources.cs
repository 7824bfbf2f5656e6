/*
 * Registers the plugin's English texts with nopCommerce's localization service, and removes them
 * again on uninstall. Resources lists every key with its text: admin setting labels under
 * AdminPrefix, storefront texts under Prefix, and controller error messages whose keys come from
 * PluginLocalizeResource. InstallAsync and UpdateAsync write the same set, so an update adds new
 * keys and overwrites changed texts. UnInstallAsync deletes by key prefix, once with the caller's
 * prefix and once with AdminPrefix.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

/// <summary>
/// Locale resources the plugin reads
/// </summary>
public static class InstallLocaleResources
{
    /// <summary>
    /// Admin keys start with this and storefront keys start with Prefix. The two share no common
    /// start, so removing all of the plugin's keys takes both deletes in UnInstallAsync.
    /// </summary>
    private const string AdminPrefix = "Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout";
    private const string Prefix = "Plugins.Payments.SezzleHostedCheckout";

    /// <summary>
    /// Built anew on every read, since this is an expression-bodied property. The error-message
    /// keys begin with Prefix plus ".ErrorMessage.", so a delete by Prefix removes them as well.
    /// Their {0} and {1} slots are left for the code that formats the message.
    /// </summary>
    private static Dictionary<string, string> Resources => new()
    {
        [$"{AdminPrefix}.MerchantId"] = "Merchant ID",
        [$"{AdminPrefix}.PublicKey"] = "Public key",
        [$"{AdminPrefix}.PrivateKey"] = "Private key",
        [$"{AdminPrefix}.CountryAPIMode"] = "Country API mode",
        [$"{AdminPrefix}.UseSandbox"] = "Use sandbox",
        [$"{AdminPrefix}.TransactMode"] = "Transaction mode",
        [$"{AdminPrefix}.CreateOrderMode"] = "Create order mode",
        [$"{AdminPrefix}.SkipPaymentInfo"] = "Skip payment info",
        [$"{AdminPrefix}.EnableOnShoppingCart"] = "Show on the shopping cart",
        [$"{AdminPrefix}.WidgetZoneShoppingCart"] = "Shopping cart widget zone",
        [$"{AdminPrefix}.EnableOnProductDetailsPage"] = "Show on the product details page",
        [$"{AdminPrefix}.WidgetProductDetailsPage"] = "Product details widget zone",
        [$"{AdminPrefix}.EnableOnProductBox"] = "Show in the product box",
        [$"{AdminPrefix}.WidgetProductBox"] = "Product box widget zone",
        [$"{AdminPrefix}.PromotionalMessageTheme"] = "Promotional message theme",
        [$"{AdminPrefix}.PromotionalMessageType"] = "Promotional message type",
        [$"{AdminPrefix}.MinimumSubTotalAmount"] = "Minimum order total",
        [$"{AdminPrefix}.AdditionalFee"] = "Additional fee",
        [$"{AdminPrefix}.AdditionalFeePercentage"] = "Additional fee as a percentage",
        [$"{AdminPrefix}.showDebugInfo"] = "Debug log",
        [$"{AdminPrefix}.SerialNumber"] = "Serial number",
        [$"{AdminPrefix}.StoreUrl"] = "Store URL",
        [$"{Prefix}.PaymentMethodDescription"] = "Pay later in interest-free instalments with Sezzle.",
        [$"{Prefix}.ShoppingCartIsEmpty"] = "The Sezzle checkout could not be prepared for your shopping cart.",
        [PluginLocalizeResource.SezzleErrorMessage_OrderIdNullOrEmtpy] = "The order reference is missing.",
        [PluginLocalizeResource.SezzleErrorMessage_OrderIdInvalidFormat] = "The order reference {0} is not valid.",
        [PluginLocalizeResource.SezzleErrorMessage_GenericError] = "The Sezzle payment could not be completed. Please try again or choose another payment method.",
        [PluginLocalizeResource.SezzleErrorMessage_GenericErrorFormat] = "The order could not be placed: the shopping cart is empty.",
        [PluginLocalizeResource.SezzleErrorMessage_OrderNotFound] = "Order {0} was not found.",
        [PluginLocalizeResource.SezzleErrorMessage_InvalidAmountFormat] = "The order total {0} does not match the amount {1} approved by Sezzle.",
        [PluginLocalizeResource.SezzleErrorMessage_ErrorInGetShoppingCartTotalFormat] = "The shopping cart total could not be calculated.",
        [PluginLocalizeResource.SezzleErrorMessage_OrderPlacementErrorFormat] = "Error placing the order: {0}",
    };

    public static Task InstallAsync() => UpdateAsync();

    public static async Task UpdateAsync()
    {
        // No language id is passed, which nopCommerce takes as every installed language. A key
        // that already exists gets the new text instead of a duplicate.
        await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
    }

    public static async Task UnInstallAsync(string prefix)
    {
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        // Any key starting with the given prefix goes. Passing Prefix here would also take the
        // ErrorMessage keys, because they share that start.
        await localizationService.DeleteLocaleResourcesAsync(prefix);
        await localizationService.DeleteLocaleResourcesAsync(AdminPrefix);
    }
}
