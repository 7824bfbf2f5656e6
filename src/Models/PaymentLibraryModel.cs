/*
 * Holds a library URL and two string settings, a message theme and a message type, with no logic.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Models;

/// <summary>
/// Represents a payment library model.
/// </summary>
public record PaymentLibraryModel : BaseNopModel
{

    #region Properties


    public string LibraryUrl { get; set; }

    public string MessageTheme { get; set; }

    public string MessageType { get; set; }
    #endregion
}
