using System;
using System.IO;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Referral.ReviewRewards.Logger;

/// <summary>
/// Writes the plug-in's debug lines, timestamped, to one log file under the host's content root
/// </summary>
public class FNSLogger
{
    private static readonly object _fileLock = new();
    private readonly bool _enabled;

    public FNSLogger(bool enabled)
    {
        _enabled = enabled;
    }

    public string GetLogFilePath()
    {
        return EngineContext.Current.Resolve<INopFileProvider>().MapPath($"~/App_Data/Logs/{PluginLog.SystemName}.log");
    }

    public void LogMessage(string message)
    {
        if (!_enabled)
            return;

        var path = GetLogFilePath();
        lock (_fileLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
        }
    }

    public Task LogMessageAsync(string message)
    {
        LogMessage(message);
        return Task.CompletedTask;
    }

    public void ClearLogFile()
    {
        var path = GetLogFilePath();
        lock (_fileLock)
        {
            if (File.Exists(path))
                File.WriteAllText(path, "");
        }
    }

    /// <returns>The log file's bytes, or null where there is no log file</returns>
    public async Task<byte[]> ReadAllBytesAsync()
    {
        var path = GetLogFilePath();
        return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
    }
}
