namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain
{
    /// <summary>
    /// Represents an order creation mode
    /// </summary>
    public enum CreateOrderMode
    {
        /// <summary>
        /// Create an order before payment
        /// </summary>
        BeforePayment,

        /// <summary>
        /// Create an order after payment
        /// </summary>
        AfterPayment = 2
    }
}
