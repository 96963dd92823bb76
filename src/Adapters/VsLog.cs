using System;
using System.IO;
using BepInEx.Logging;

namespace VitalSigns.Adapters;

/// <summary>
/// The mod's log: every line goes to the plug-in's log source and, with the time, to its own file,
/// so a player can send one file that tells what the mod did.
/// </summary>
internal sealed class VsLog
{
    private readonly ManualLogSource _source;
    private readonly string _path;
    private readonly object _lock = new();
    private bool _hasReportedFileFailure;

    public VsLog(ManualLogSource source, string path)
    {
        _source = source;
        _path = path;
    }

    public void Write(string line)
    {
        _source.LogInfo(line);
        // Lines can come from the web view's thread as well as the game's.
        lock (_lock)
        {
            try
            {
                File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}");
            }
            catch (Exception ex)
            {
                // A file that cannot be written leaves the log source, and says so once.
                if (!_hasReportedFileFailure) _source.LogWarning($"could not write {_path}: {ex.Message}");
                _hasReportedFileFailure = true;
            }
        }
    }
}
