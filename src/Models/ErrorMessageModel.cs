using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Models;

/// <summary>
/// Represents an error message model.
/// </summary>
public record ErrorMessageModel : BaseNopModel
{
    #region Properties

    public IList<string> Warnings { get; set; } = new List<string>();

    #endregion
}
