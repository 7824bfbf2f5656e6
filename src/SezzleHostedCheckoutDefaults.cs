namespace MelveVo.Plugin.Payments.SezzleHostedCheckout
{
    public static class SezzleHostedCheckoutDefaults
    {
        /// <summary>
        /// Gets a name of the route to post-purchase callback controller
        /// </summary>
        public static string ConfirmCallbackHandlerRoute => "Plugin.Payments.SezzleHostedCheckout.ConfirmCallbackHandler";

        /// <summary>
        /// Gets a name of the route to post-purchase callback controller
        /// </summary>
        public static string CancelCallbackHandlerRoute => "Plugin.Payments.SezzleHostedCheckout.CancelCallbackHandler";

        /// <summary>
        /// Order UUID attribute
        /// </summary>
        public static string OrderUUId => "SezzleHostedCheckoutOrderUUID";

        /// <summary>
        /// Name of the payment info view component
        /// </summary>
        public const string PaymentViewComponentName = "SezzleHostedCheckoutPayment";
    }
}
