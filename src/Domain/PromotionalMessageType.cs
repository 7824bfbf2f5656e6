namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain
{
    /// <summary>
    /// Represents a promotional message type
    /// </summary>
    public enum PromotionalMessageType
    {
        /// <summary>
        /// Logo
        /// </summary>
        logo,

        /// <summary>
        /// Text
        /// </summary>
        text,

        /// <summary>
        /// Symbol
        /// </summary>
        symbol
    }
}
