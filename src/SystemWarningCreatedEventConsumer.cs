/*
 * Adds a licence notice to the admin system warnings when a SystemWarningCreatedEvent arrives. It
 * asks the injected plugin for a licence message and appends it, prefixed with the plugin's system
 * name.
 */
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    private readonly TestDataPlugin _plugin;

    public SystemWarningCreatedEventConsumer(TestDataPlugin plugin)
    {
        this._plugin = plugin;
    }

    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        string licenceMessage;

        try
        {
            licenceMessage = await this._plugin.GetMessageAboutLicenceAsync();
        }
        catch
        {
            return;
        }

        if (string.IsNullOrEmpty(licenceMessage))
            return;
        
        eventMessage.SystemWarnings.Add(new SystemWarningModel
        {
            Level = SystemWarningLevel.CopyrightRemovalKey,
            Text = $"{PluginLog.SystemName} - {licenceMessage}",
            DontEncode = true,
        });
    }
}
