/*
 * Reads the well-fed passive buff's parameters and the display names of two buffs from game
 * config, falling back to built-in names when data is absent. WellFed reads config at most once
 * after data loads and keeps the result. Names caches per language and uses WellFed's satietyBonus
 * as the id of the buff it names.
 */
using System;
using GameCore.HotUpdate;
using VitalSigns.Core;

namespace VitalSigns.Adapters;

/// <summary>Texts read from the game: other buffs, the well-fed threshold, display names.</summary>
internal static class GameTexts
{
    private const int WellFedPassive = 10009;

    /// <summary>
    /// Holds IntValue0, IntValue1 and IntValue3 of the passive's effect. It stays null if the buff
    /// or effect is missing or a threshold is not positive.
    /// </summary>
    private static (int satietyBonus, int satietyMin, int max)? _wellFed;
    private static bool _isWellFedRead;
    private static GameNames? _names;
    private static bool _namesAreChinese;

    public static (int satietyMin, int max)? WellFedRule()
    {
        return WellFed() is { } r ? (r.satietyMin, r.max) : null;
    }

    public static GameNames Names(bool isChinese)
    {
        if (_names is not null && _namesAreChinese == isChinese) return _names;

        var config = GameSingleton.Existing<ConfigManager>();
        // Before data loads, the fallback names are returned uncached, so a later call can still
        // read the real ones.
        if (config?._Config_Buff_Dict is null || config._Config_Buff_Dict.Count == 0)
            return Fallback(isChinese);

        var language = isChinese ? LanguageType.ChineseSimplified : LanguageType.English;
        // Without well-fed data, buff id 0 is looked up, and the fallback applies if it is absent.
        _names = new GameNames(
            BuffName(config, WellFed()?.satietyBonus ?? 0, language) ?? Fallback(isChinese).WellFed,
            BuffName(config, GameKey.Buff_BagOverweight, language) ?? Fallback(isChinese).Overweight);
        _namesAreChinese = isChinese;
        return _names;
    }

    private static (int satietyBonus, int satietyMin, int max)? WellFed()
    {
        if (!_isWellFedRead) ReadWellFed();
        return _wellFed;
    }

    private static void ReadWellFed()
    {
        var config = GameSingleton.Existing<ConfigManager>();
        var buffs = config?._Config_Buff_Dict;
        var effects = config?._Config_Effect_Dict;
        if (buffs is null || effects is null || buffs.Count == 0) return;   // data not loaded yet
        // The value is marked read only once the tables exist, so main-menu calls retry later.
        // After that, a missing passive is never looked up again.
        _isWellFedRead = true;

        if (!buffs.ContainsKey(WellFedPassive)) return;
        Config_Buff buff = buffs[WellFedPassive];
        if (buff is null || !effects.ContainsKey(buff.EffectConfigId)) return;
        Config_Effect effect = effects[buff.EffectConfigId];
        // Both thresholds must be positive; an effect with IntValue1 of 0 is rejected.
        if (effect is { IntValue1: > 0, IntValue3: > 0 })
            _wellFed = (effect.IntValue0, effect.IntValue1, effect.IntValue3);
    }

    private static string? BuffName(ConfigManager config, int buffId, LanguageType language)
    {
        try
        {
            if (!config._Config_Buff_Dict.ContainsKey(buffId)) return null;
            string? key = config._Config_Buff_Dict[buffId]?.Name;
            string? text = string.IsNullOrEmpty(key) ? null : config.GetLocalTxtByLanguage(key!, language);
            // Blank text, or text equal to its key, counts as missing.
            return string.IsNullOrWhiteSpace(text) || text == key ? null : text!.Trim();
        }
        catch (Exception) { return null; }
    }

    private static GameNames Fallback(bool isChinese) => isChinese
        ? new GameNames("饱腹富余", "超重")
        : new GameNames("Well Fed", "Overweight");
}
