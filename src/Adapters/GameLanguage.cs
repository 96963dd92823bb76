using System;
using GameCore.HotUpdate;

namespace VitalSigns.Adapters;

/// <summary>The game's actual display language, absent a mod setting — it has that setting itself.</summary>
internal static class GameLanguage
{
    public static bool IsChinese()
    {
        // Any failure, or no settings singleton yet, falls back to English.
        try { return GameSingleton.Existing<SettingManager>()?.IsChinese() ?? false; }
        catch (Exception) { return false; }
    }
}
