/*
 * Holds the plugin's configuration as an ISettings type, which nopCommerce's settings service
 * loads and saves as stored settings. It covers keys, API and transaction modes, the sandbox flag,
 * widget placement, promotional message style, fees, debug output and a serial number.
 */
using Nop.Core.Configuration;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

public class SezzleHostedCheckoutSettings : ISettings
{
    public string MerchantId { get; set; }
    public string PublicKey { get; set; }
    public string PrivateKey { get; set; }
    public CountryAPIMode CountryAPIMode { get; set; }
    public TransactMode TransactMode { get; set; }
    public bool UseSandbox { get; set; }
    public CreateOrderMode CreateOrderMode { get; set; }
    public bool SkipPaymentInfo { get; set; }
    public bool EnableOnShoppingCart { get; set; }
    public string WidgetZoneShoppingCart { get; set; }
    public bool EnableOnProductDetailsPage { get; set; }
    public string WidgetProductDetailsPage { get; set; }
    public bool EnableOnProductBox { get; set; }
    public string WidgetProductBox { get; set; }
    public PromotionalMessageType PromotionalMessageType { get; set; }
    public PromotionalMessageTheme PromotionalMessageTheme { get; set; }
    /// <summary>
    /// Nullable, so this amount can be left unset, while AdditionalFee always holds a value and
    /// defaults to zero.
    /// </summary>
    public decimal? MinimumSubTotalAmount { get; set; }
    public bool AdditionalFeePercentage { get; set; }
    public decimal AdditionalFee { get; set; }
    public bool showDebugInfo { get; set; }
    public string SerialNumber { get; set; }
}
