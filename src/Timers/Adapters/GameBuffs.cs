using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.HotUpdate;
using VitalSigns.Adapters;
using VitalSigns.Timers.Core;

namespace VitalSigns.Timers.Adapters;

// The game's own buff configuration, read once. Only buffs the game itself draws a timer for are
// listed, so the page lists what the HUD shows and nothing the game set aside.
internal static class GameBuffs
{
    /// <summary>
    /// Set only once both language tables are loaded. Until then every call rebuilds the list.
    /// </summary>
    private static IReadOnlyList<BuffEntry>? _entries;

    public static IReadOnlyList<BuffEntry>? Entries(Action<string> log)
    {
        if (_entries != null)
        {
            return _entries;
        }

        ConfigManager? config = GameSingleton.Existing<ConfigManager>();
        Il2CppSystem.Collections.Generic.Dictionary<int, Config_Buff>? configs =
            config?._Config_Buff_Dict;
        // Null while the game's config is not ready; nothing is cached, so a later call tries
        // again.
        if (config == null || configs == null || configs.Count == 0)
        {
            return null;
        }

        bool preferChinese = GameLanguage.IsChinese();
        List<BuffEntry> found = new List<BuffEntry>();
        foreach (Config_Buff configured in configs.Values)
        {
            // Hidden and untimed buffs are dropped with the same test BuffHooks uses, so every
            // listed buff is one the hooks scale.
            if (configured == null || !Scope.IsTimedVisible(configured.IsHide, configured.BuffDuring))
            {
                continue;
            }

            (string NameEn, string NameZh) name = BuffText.Pick(
                preferChinese,
                Current(config, configured.Name),
                Text(config, configured.Name, LanguageType.English),
                Text(config, configured.Name, LanguageType.Chinese),
                NonEmpty(configured.Name_Local));
            (string DescEn, string DescZh) description = BuffText.Pick(
                preferChinese,
                Current(config, configured.Des),
                Text(config, configured.Des, LanguageType.English),
                Text(config, configured.Des, LanguageType.Chinese),
                NonEmpty(configured.Des_Local));
            found.Add(new BuffEntry(
                configured.ID,
                configured.IsGood,
                configured.BuffDisplayType,
                configured.BuffDuring,
                name.NameEn,
                name.NameZh,
                description.DescEn,
                description.DescZh));
        }

        // Sorted by id so the page gets the same order whatever order the game's dictionary
        // yields.
        List<BuffEntry> ordered = found.OrderBy(entry => entry.Id).ToList();

        // Judged only once both language tables are loaded: what this first reads can be the
        // game's own English until its Chinese table arrives, and that would freeze it for good.
        if (!BothLanguagesLoaded(config))
        {
            // Returned but not kept, so a later call can pick up the Chinese text once it loads.
            return ordered;
        }

        _entries = ordered;
        log(_entries.Count + " visible timed buffs listed");
        return _entries;
    }

    // The text the game is showing right now, whatever language that is. Null when the key is
    // unset or the game has no text for it.
    private static string? Current(ConfigManager config, string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        try
        {
            string text = config.GetLocalTxt(key);
            // Getting the key itself back means the game has no text for it, and that counts as
            // missing.
            return string.IsNullOrWhiteSpace(text) || text == key ? null : text;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static bool BothLanguagesLoaded(ConfigManager config)
    {
        try
        {
            CustomCache? cache = config.customCache;
            return cache?.EnglishLanguageMap != null && cache.ChineseLanguageMap != null;
        }
        catch (Exception)
        {
            // Any failure reading the cache counts as not loaded, so the list stays uncached and
            // is read again.
            return false;
        }
    }

    private static string? Text(ConfigManager config, string key, LanguageType language)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        try
        {
            string text = config.GetLocalTxtByLanguage(key, language);
            return string.IsNullOrWhiteSpace(text) || text == key ? null : text;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string? NonEmpty(string text)
    {
        return string.IsNullOrWhiteSpace(text) ? null : text;
    }
}
