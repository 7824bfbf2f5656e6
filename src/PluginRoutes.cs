namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

/// <summary>
/// Names of the nopCommerce routes the plugin redirects to
/// </summary>
public static class PluginRoutes
{
    public const string CheckoutComplete = "CheckoutCompleted";
    public const string CheckoutPaymentMethod = "CheckoutPaymentMethod";
    public const string OrderDetails = "OrderDetails";
}
