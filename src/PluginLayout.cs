namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

/// <summary>
/// Views resolved under the plugin's themes/{theme}/Views/ folder
/// </summary>
public static class PluginLayout
{
    public const string SezzleError_ViewPath = "SezzleError";
}
