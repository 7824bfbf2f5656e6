namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain
{
    /// <summary>
    /// Represents country API mode
    /// </summary>
    public enum CountryAPIMode
    {
        /// <summary>
        /// USA and CA API Mode
        /// </summary>
        USA_CA,

        /// <summary>
        /// EU API Mode
        /// </summary>
        EU
    }
}
