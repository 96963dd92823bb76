namespace VitalSigns.Timers.Core;

/// <summary>The game's name for a buff, in both languages.
/// <para>Pure string rules: no Unity, and testable without the game on Windows.</para></summary>
public static class BuffText
{
    /// <summary>The name to show, and the name to read a line's heading as.</summary>
    public static (string English, string Chinese) Pick(
        bool isChinese,
        string? current,
        string? english,
        string? chinese,
        string? local)
    {
        // A known name wins. Without one, the current name fills the slot of the language the game
        // runs in; the Chinese slot falls back to the local name after that.
        var englishName = english ?? (!isChinese ? current : null) ?? "";
        // Unlike the English slot, the Chinese one falls back to the local name, so an English
        // game with only a local name still yields a Chinese heading; both slots end as "" rather
        // than null.
        var chineseName = chinese ?? (isChinese ? current : null) ?? local ?? "";
        return (englishName, chineseName);
    }
}
