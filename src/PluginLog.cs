namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

/// <summary>
/// Names of the plugin used in its logs, messages and paths
/// </summary>
public static class PluginLog
{
    /// <summary>
    /// The payment method's system name, as in plugin.json
    /// </summary>
    public const string SystemName = "MelveVo.Payments.SezzleHostedCheckout";

    public const string PluginSystemName = SystemName;

    public const string PluginName = "Sezzle Hosted Checkout";

    public const string NopCommerceMessagePrefix = PluginName + ":";

    /// <summary>
    /// The plugin's folder in the host
    /// </summary>
    public const string Folder = "~/Plugins/" + SystemName;
}
