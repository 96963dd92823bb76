// Replacement for the toolkit plug-in's live settings: a watch runs now and again on every change.
using BepInEx.Configuration;

namespace ExiledToolkit;

public static class LiveSettings
{
    public static void Watch(Action apply, ConfigEntryBase[] entries)
    {
        apply();
        foreach (ConfigEntryBase entry in entries) entry.SettingChanged += (_, _) => apply();
    }
}
