namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain
{
    /// <summary>
    /// Represents a transaction mode
    /// </summary>
    public enum TransactMode
    {
        /// <summary>
        /// Authorize
        /// </summary>
        Authorize,

        /// <summary>
        /// Authorize and capture
        /// </summary>
        AuthorizeAndCapture = 2
    }
}
