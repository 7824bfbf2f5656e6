/*
 * Holds the resource keys of the error messages. Their English texts are installed by
 * InstallLocaleResources.
 */
namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

/// <summary>
/// Resource keys of the payment controller's error messages
/// </summary>
public static class PluginLocalizeResource
{
    /// <summary>
    /// Ends with a dot and starts with InstallLocaleResources' storefront prefix, so a key reads
    /// for example "Plugins.Payments.SezzleHostedCheckout.ErrorMessage.OrderNotFound".
    /// </summary>
    private const string Prefix = "Plugins.Payments.SezzleHostedCheckout.ErrorMessage.";

    public const string SezzleErrorMessage_OrderIdNullOrEmtpy = Prefix + "OrderIdNullOrEmpty";
    public const string SezzleErrorMessage_OrderIdInvalidFormat = Prefix + "OrderIdInvalidFormat";
    public const string SezzleErrorMessage_GenericError = Prefix + "GenericError";
    public const string SezzleErrorMessage_GenericErrorFormat = Prefix + "GenericErrorFormat";
    public const string SezzleErrorMessage_OrderNotFound = Prefix + "OrderNotFound";
    /// <summary>
    /// Its English text takes two arguments, {0} for the order total and {1} for the approved
    /// amount.
    /// </summary>
    public const string SezzleErrorMessage_InvalidAmountFormat = Prefix + "InvalidAmountFormat";
    public const string SezzleErrorMessage_ErrorInGetShoppingCartTotalFormat = Prefix + "ErrorInGetShoppingCartTotalFormat";
    public const string SezzleErrorMessage_OrderPlacementErrorFormat = Prefix + "OrderPlacementErrorFormat";
}
