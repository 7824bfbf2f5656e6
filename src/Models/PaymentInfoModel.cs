/*
 * Holds warnings, a checkout URL and whether terms of service are required, with no logic of its
 * own.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Models;

/// <summary>
/// Represents a payment info model.
/// </summary>
public record PaymentInfoModel : BaseNopModel
{

    #region Properties

    /// <summary>
    /// Starts as an empty list, so it is non-null unless reassigned.
    /// </summary>
    public IList<string> Warnings { get; set; } = new List<string>();
    public string CheckoutUrl { get; set; }

    public bool TermsOfServiceRequired { get; set; }

    #endregion
}
