using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Models;

/// <summary>
/// Represents a promotional messaging info model.
/// </summary>
public record PromotionalMessagingInfoModel : BaseNopModel
{

    #region Properties


    public string PageType { get; set; }
    public int Amount { get; set; }

    public int ProductId { get; set; }

    #endregion
}
