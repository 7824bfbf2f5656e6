namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain
{
    /// <summary>
    /// Represents a promotional message theme
    /// </summary>
    public enum PromotionalMessageTheme
    {
        /// <summary>
        /// Light
        /// </summary>
        light,

        /// <summary>
        /// Dark
        /// </summary>
        dark,

        /// <summary>
        /// Grayscale
        /// </summary>
        grayscale,

        /// <summary>
        /// White
        /// </summary>
        white
    }
}
