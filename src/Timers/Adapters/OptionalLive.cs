using System;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using ExiledToolkit;

namespace VitalSigns.Timers.Adapters;

/// <summary>
/// Watching settings for change, done through Exiled's Toolkit where it's there and by
/// applying them once where it isn't, so that this mod still works on its own.
///
/// The Toolkit is only named inside a method that is never inlined and never called unless
/// the Toolkit is loaded, so the mod loads without it.
/// </summary>
internal static class OptionalLive
{
    /// <summary>
    /// Must equal the Toolkit plugin's GUID, or the Toolkit never counts as installed and every
    /// setting is applied once.
    /// </summary>
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";

    public const string ToolkitVersion = ">=0.11.0";

    /// <summary>
    /// Lazy, so the log source is only created when there is a warning or error to write.
    /// </summary>
    private static readonly Lazy<ManualLogSource> Log = new(() =>
        Logger.CreateLogSource(typeof(OptionalLive).Assembly.GetName().Name ?? "Settings"));

    /// <summary>
    /// True where the Toolkit plugin is loaded.
    /// </summary>
    public static bool IsToolkitInstalled => IL2CPPChainloader.Instance.Plugins.ContainsKey(ToolkitGuid);

    /// <summary>
    /// A watch for one entry, with what to do about it given its value.
    /// </summary>
    public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply)
        => Watch(() => apply(entry.Value), entry);

    /// <summary>
    /// A watch that recalculates from whatever several entries are at the time, and not
    /// from the change that set it off.
    /// </summary>
    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        // Without the Toolkit, or with one lacking what is needed, the setting is applied once,
        // right now.
        if (IsToolkitInstalled && TryWatchWithToolkit(apply, entries)) return;

        ApplyOnce(apply);
    }

    /// <summary>
    /// False where the installed Toolkit turns out not to have what is needed, so the
    /// setting is applied once instead.
    /// </summary>
    private static bool TryWatchWithToolkit(Action apply, ConfigEntryBase[] entries)
    {
        try
        {
            WatchWithToolkit(apply, entries);
            return true;
        }
        catch (Exception ex) when (ex is TypeLoadException or MissingMethodException
                                     or FileNotFoundException or FileLoadException)
        {
            Log.Value.LogWarning("Exiled's Toolkit is older than 0.4.0, so settings are " +
                "read once at start: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Keeping the Toolkit reference in its own non-inlined method makes a binding failure surface
    /// at this call, inside the try above.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void WatchWithToolkit(Action apply, ConfigEntryBase[] entries)
        => LiveSettings.Watch(apply, entries);

    private static void ApplyOnce(Action apply)
    {
        try
        {
            // A failing apply is logged rather than thrown, so one bad setting doesn't stop the
            // rest from being watched or applied.
            apply();
        }
        catch (Exception ex)
        {
            Log.Value.LogError("could not apply a setting: " + ex);
        }
    }
}
