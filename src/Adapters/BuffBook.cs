/*
 * Turns the game's buff, effect, action, item and food-type config into BuffRule values and
 * display names, and caches each result in static maps. Rule and Foods first call IsCurrent, which
 * compares the live buff table by reference and the requested language, and wipes the text-bearing
 * caches when either differs. Rules also draw on the cure and suppressor maps. ReadCureMap fills
 * those lazily on the first rule read after the buff table instance changes.
 */
using System;
using System.Collections.Generic;
using GameCore.HotUpdate;
using VitalSigns.Core;

namespace VitalSigns.Adapters;

/// <summary>Maps GameCore buff/item config to pure data, once per display language.</summary>
internal static class BuffBook
{
    private const string ColdTag = "ColdDebuff";
    internal const string SuppressibleTag = "SuppressibleDebuff";
    internal const string SuppressorTag = "DebuffSuppressor";
    private const string ColdReduceEffect = "Buff/AE_ColdDebuffReduce";
    private const string CondOnOtherBuffEffect = "Buff/Buff_CondOnOtherBuff";

    /// <summary>
    /// This is the buff table last seen. IsCurrent compares it by reference, so a reload that swaps
    /// in a new dictionary instance counts as a change even if its contents are equal.
    /// </summary>
    private static Il2CppSystem.Collections.Generic.Dictionary<int, Config_Buff>? _buffTable;
    private static bool _isChinese;

    // Distinct values (not freshly built empty containers), so equal beliefs compare equal
    private static readonly List<int> SuppressAll = new();
    private static readonly List<string> FoodNames = new();
    private static readonly int[] NoItems = Array.Empty<int>();

    /// <summary>
    /// Rules only holds ids that resolved to a buff, so an unknown id is looked up again on every
    /// call.
    /// </summary>
    private static readonly Dictionary<int, BuffRule> Rules = new();
    private static readonly Dictionary<int, (string Name, string Icon)> Items = new();
    /// <summary>
    /// These maps hold ids and no text, and ReadCureMap builds them. CuresOf maps a buff id to the
    /// items whose use removes it. SuppressorsOf maps a buff id to the items that add a conditional
    /// buff naming it.
    /// </summary>
    private static readonly Dictionary<int, List<int>> CuresOf = new();
    private static readonly Dictionary<int, List<int>> SuppressorsOf = new();
    /// <summary>
    /// This flag is reset only when the buff table instance changes, not on a language switch,
    /// because the maps it guards carry no text.
    /// </summary>
    private static bool _isCureMapRead;

    /// <summary>
    /// Returns null while no buff table is loaded or when the id has no config entry; otherwise
    /// returns the cached or freshly built rule.
    /// </summary>
    public static BuffRule? Rule(ConfigManager config, int buffId, bool isChinese)
    {
        if (!IsCurrent(config, isChinese)) return null;
        if (Rules.TryGetValue(buffId, out BuffRule? cached)) return cached;
        BuffRule? rule = ReadRule(config, buffId, isChinese);
        if (rule != null) Rules[buffId] = rule;
        return rule;
    }

    /// <summary>
    /// Falls back to "#id" for the name and an empty icon when the item or its translation is
    /// missing; for example, item 42 with no config gives ("#42", ""). Results are cached by id
    /// alone.
    /// </summary>
    public static (string Name, string Icon) Item(ConfigManager config, int itemId, bool isChinese)
    {
        if (Items.TryGetValue(itemId, out (string Name, string Icon) cached)) return cached;
        (string Name, string Icon) value =
            config._Config_Item_Dict.TryGetValue(itemId, out Config_Item? item) && item != null
                ? (Text(config, item.ItemName, isChinese) ?? $"#{itemId}", item.WebIcon ?? "")
                : ($"#{itemId}", "");
        Items[itemId] = value;
        return value;
    }

    /// <summary>The display name of each food tier.</summary>
    public static IReadOnlyList<string> Foods(ConfigManager config, bool isChinese)
    {
        // Off-game the shared empty list is returned, so callers see zero tiers rather than
        // placeholders.
        if (!IsCurrent(config, isChinese)) return FoodNames; // empty off-game
        if (FoodNames.Count > 0) return FoodNames;
        var foodTypes = config._Config_FoodType_Dict;
        // Tiers are config ids 1 through BuffRule.FoodTypes, so index 0 holds tier 1. A missing
        // tier or translation yields "#i", e.g. "#3" for tier 3.
        for (int i = 1; i <= BuffRule.FoodTypes; i++)
            FoodNames.Add(foodTypes is not null && foodTypes.TryGetValue(i, out Config_FoodType? food) && food is not null
                ? Text(config, food.Name, isChinese) ?? $"#{i}"
                : $"#{i}");
        return FoodNames;
    }

    /// <summary>The multiplier GameCore applies to cold debuffs (GetColdDebuffFactor).</summary>
    public static double ColdFactor(ConfigManager config, IEnumerable<int> runningBuffIds)
    {
        // Sums FloatValue0 over every running buff whose effect is the cold-reduction effect,
        // skipping ids with no config. Reductions 0.3 and 0.5 give 1 − 0.8 = 0.2, while 0.7 and
        // 0.6 sum to 1.3 and clamp to 0.
        double reduction = 0;
        foreach (int id in runningBuffIds)
        {
            Config_Effect? effect = Effect(config, id);
            if (effect is not null && effect.ConfigName == ColdReduceEffect)
                reduction += effect.FloatValue0;
        }
        return Math.Clamp(1 - reduction, 0, 1);
    }

    /// <summary>Rebuild the cache when GameCore's buff table changes (load / language / scene).</summary>
    private static bool IsCurrent(ConfigManager config, bool isChinese)
    {
        var buffs = config._Config_Buff_Dict;
        if (buffs is null || buffs.Count == 0) return false;      // not loaded yet (main menu)
        if (ReferenceEquals(buffs, _buffTable) && isChinese == _isChinese) return true;
        // A language-only change leaves the cure maps intact, while a new table instance forces
        // them to be rebuilt on the next rule read.
        if (!ReferenceEquals(buffs, _buffTable)) _isCureMapRead = false;
        _buffTable = buffs;
        _isChinese = isChinese;
        Rules.Clear();
        Items.Clear();
        FoodNames.Clear();
        return true;
    }

    // ---- rule construction ---------------------------------------------------

    private static BuffRule? ReadRule(ConfigManager config, int buffId, bool isChinese)
    {
        if (!config._Config_Buff_Dict.TryGetValue(buffId, out Config_Buff? buff) || buff == null) return null;
        // The cure and suppressor maps must exist before the rule copies its Cures and Suppressors
        // from them.
        if (!_isCureMapRead) ReadCureMap(config);
        config._Config_Effect_Dict.TryGetValue(buff.EffectConfigId, out Config_Effect? e);

        // A suppressible buff accepts every item in SuppressAll, followed by any items that
        // specifically target this id, without duplicates. Copying into a new list keeps later
        // clears of SuppressAll from reaching rules already built.
        bool suppressible = HasTag(buff, SuppressibleTag);
        var suppressedBy = new List<int>();
        if (suppressible) suppressedBy.AddRange(SuppressAll);
        if (SuppressorsOf.TryGetValue(buffId, out List<int>? specific))
            foreach (int id in specific)
                if (!suppressedBy.Contains(id)) suppressedBy.Add(id);

        var zeroStats = new double[BuffRule.Stats];
        var zeroFoods = new double[BuffRule.FoodTypes];
        // Each four-value stat array is ordered satiety, morale, stamina, vitality. A buff without
        // effect config shares the zero arrays for all of them. Cures is the list held in CuresOf
        // itself, or the shared empty array.
        return new BuffRule(
            Id: buffId,
            Name: Text(config, buff.Name, isChinese) ?? $"#{buffId}",
            IsGood: buff.IsGood,
            IsCold: HasTag(buff, ColdTag),
            IsSuppressible: suppressible,
            Interval: e?.BuffInterval ?? 0,
            Every: e == null ? zeroStats : new double[] { e.BuffSatietyInterval, e.BuffMoraleInterval,
                e.BuffStaminaInterval, e.BuffVitalityInterval },
            AtStart: e == null ? zeroStats : new double[] { e.BuffSatietyStart, e.BuffMoraleStart, e.BuffStaminaStart, e.BuffVitalityStart },
            AtEnd: e == null ? zeroStats : new double[] { e.BuffSatietyEnd, e.BuffMoraleEnd, e.BuffStaminaEnd, e.BuffVitalityEnd },
            Max: e == null ? zeroStats : new double[] { e.BuffSatietyMax, e.BuffMoraleMax, e.BuffStaminaMax, e.BuffVitalityMax },
            Gain: e == null ? zeroStats : new double[] { e.BuffSatietyAdd, e.BuffMoraleAdd, e.BuffStaminaAdd, e.BuffVitalityAdd },
            Loss: e == null ? zeroStats : new double[] { e.BuffSatietyDel, e.BuffMoraleDel, e.BuffStaminaDel, e.BuffVitalityDel },
            Speed: e?.BuffSpeed ?? 0,
            SatietyFood: e == null ? zeroFoods : SatietyFood(e),
            MoraleFood: e == null ? zeroFoods : MoraleFood(e),
            Cures: CuresOf.TryGetValue(buffId, out List<int>? cures) ? cures : NoItems,
            Suppressors: suppressedBy);
    }

    /// <summary>
    /// Holds eleven per-tier ratios in tier order, with index 0 for food tier 1. MoraleFood follows
    /// the same layout with the morale fields.
    /// </summary>
    private static double[] SatietyFood(Config_Effect e) => new double[]
    {
        e.BuffSatietyFood1Add_Ratio, e.BuffSatietyFood2Add_Ratio, e.BuffSatietyFood3Add_Ratio, e.BuffSatietyFood4Add_Ratio,
        e.BuffSatietyFood5Add_Ratio, e.BuffSatietyFood6Add_Ratio, e.BuffSatietyFood7Add_Ratio, e.BuffSatietyFood8Add_Ratio,
        e.BuffSatietyFood9Add_Ratio, e.BuffSatietyFood10Add_Ratio, e.BuffSatietyFood11Add_Ratio,
    };

    private static double[] MoraleFood(Config_Effect e) => new double[]
    {
        e.EF_BuffMoraleFood1Add_Ratio, e.EF_BuffMoraleFood2Add_Ratio, e.EF_BuffMoraleFood3Add_Ratio, e.EF_BuffMoraleFood4Add_Ratio,
        e.EF_BuffMoraleFood5Add_Ratio, e.EF_BuffMoraleFood6Add_Ratio, e.EF_BuffMoraleFood7Add_Ratio, e.EF_BuffMoraleFood8Add_Ratio,
        e.EF_BuffMoraleFood9Add_Ratio, e.EF_BuffMoraleFood10Add_Ratio, e.EF_BuffMoraleFood11Add_Ratio,
    };

    // ---- derived maps --------------------------------------------------------

    /// <summary>itemId → buffs its use action removes; suppressor itemId → buffs it allows.</summary>
    private static void ReadCureMap(ConfigManager config)
    {
        // The flag is set before the null check, so if a table is missing the maps stay empty and
        // are not retried until the buff table instance changes.
        _isCureMapRead = true;
        CuresOf.Clear();
        SuppressorsOf.Clear();
        SuppressAll.Clear();
        var actions = config._Config_Action_Dict;
        var effects = config._Config_Effect_Dict;
        var buffs = config._Config_Buff_Dict;
        if (config._Config_Item_Dict is null || actions is null || effects is null) return;

        foreach (Config_Item item in config._Config_Item_Dict.Values)
        {
            // The chain runs from the item to its use action to that action's effect. A break
            // anywhere in the chain, or an unusable item, skips the item.
            if (item == null || item.CantUse || item.UseAction <= 0) continue;
            if (!actions.TryGetValue(item.UseAction, out Config_Action? action) || action is null) continue;
            if (!effects.TryGetValue(action.EffectConfigID, out Config_Effect? effect) || effect is null) continue;

            // Every buff the effect deletes records this item as a cure.
            if (effect.EDelBuff != null)
                foreach (int buffId in effect.EDelBuff) AddTo(CuresOf, buffId, item.ID);

            if (effect.EAddBuff == null) continue;
            foreach (int addedId in effect.EAddBuff)
            {
                if (!buffs.TryGetValue(addedId, out Config_Buff? addedBuff) || addedBuff is null) continue;

                // An item that adds a buff tagged as a suppressor joins SuppressAll, which every
                // suppressible buff accepts.
                if (HasTag(addedBuff, SuppressorTag) && !SuppressAll.Contains(item.ID)) SuppressAll.Add(item.ID);

                if (!effects.TryGetValue(addedBuff.EffectConfigId, out Config_Effect? addedEffect)) continue;
                // A conditional buff names its target in IntValue0, so the item is recorded as a
                // suppressor of that target only.
                if (addedEffect?.ConfigName == CondOnOtherBuffEffect)
                    AddTo(SuppressorsOf, addedEffect.IntValue0, item.ID);
            }
        }
    }

    /// <summary>
    /// Creates the list on the first use of a key and keeps entries unique, so an item seen twice
    /// is listed once.
    /// </summary>
    private static void AddTo(Dictionary<int, List<int>> map, int key, int item)
    {
        if (!map.TryGetValue(key, out List<int>? list)) map[key] = list = new List<int>();
        if (!list.Contains(item)) list.Add(item);
    }

    /// <summary>
    /// Returns null when either the buff or its effect is absent from the tables.
    /// </summary>
    private static Config_Effect? Effect(ConfigManager config, int buffId) =>
        config._Config_Buff_Dict.TryGetValue(buffId, out Config_Buff? buff) && buff != null &&
        config._Config_Effect_Dict.TryGetValue(buff.EffectConfigId, out Config_Effect? effect)
            ? effect : null;

    /// <summary>
    /// Tags are compared with case-sensitive ordinal equality. A buff with no tag list has no tags.
    /// </summary>
    public static bool HasTag(Config_Buff buff, string tag)
    {
        var tags = buff.TagList;
        if (tags == null) return false;
        for (int i = 0; i < tags.Count; i++)
            if (tags[i] == tag) return true;
        return false;
    }

    /// <summary>The game's own translation; null (→ id fallback) if missing or untranslatable.</summary>
    private static string? Text(ConfigManager config, string? key, bool isChinese)
    {
        // Null or empty keys, blank results, results equal to the key, and any exception all give
        // null, so callers substitute their "#id" text. Good results are trimmed.
        if (string.IsNullOrEmpty(key)) return null;
        try
        {
            string text = config.GetLocalTxtByLanguage(key!, isChinese ? LanguageType.ChineseSimplified : LanguageType.English);
            return string.IsNullOrWhiteSpace(text) || text == key ? null : text.Trim();
        }
        catch (Exception) { return null; }
    }
}
