/*
 * Appends timestamped lines to log.txt in the plugin folder, but only when the logger was created
 * as activated. A static semaphore shared by every instance serializes appends and clearing within
 * the process.
 */
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout;

/// <summary>
/// The plugin's debug log: a text file in the plugin folder
/// </summary>
public class ZENDATRALogger
{
    private static readonly SemaphoreSlim FileLock = new(1, 1);
    private readonly bool _isActivated;

    public ZENDATRALogger(bool isActivated)
    {
        _isActivated = isActivated;
    }

    public string GetLogFilePath()
    {
        // nopCommerce's file provider maps the app-relative "~/Plugins/<system name>/log.txt" to a
        // disk path.
        return EngineContext.Current.Resolve<INopFileProvider>().MapPath($"{PluginLog.Folder}/log.txt");
    }

    public async Task LogMessageAsync(string message)
    {
        if (!_isActivated)
            return;

        await FileLock.WaitAsync();
        try
        {
            // Each line is the UTC time, a space, then the message, for example "2000-01-31
            // 13:05:09 text".
            await File.AppendAllTextAsync(GetLogFilePath(), $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
        }
        finally
        {
            FileLock.Release();
        }
    }

    /// <summary>
    /// Clears the file whether or not logging is activated, and blocks the calling thread while it
    /// waits for the lock.
    /// </summary>
    public void ClearLogFile()
    {
        FileLock.Wait();
        try
        {
            File.WriteAllText(GetLogFilePath(), string.Empty);
        }
        finally
        {
            FileLock.Release();
        }
    }
}
