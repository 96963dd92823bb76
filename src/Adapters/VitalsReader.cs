/*
 * Reads the player's stats, buffs, bag, Well Fed state and fitness from the game's singletons and
 * packs them into one Vitals value for the HUD, or returns null until both the battle world with a
 * player and the config manager exist. Each running buff is matched by config id to a BuffBook
 * rule. The buffs that are neither suppressed nor without a rule then scale each stat's gains and
 * losses by their layers. The costlier details (maximums, coming losses, cure items, food
 * modifiers, gain sources) are built only when withDetails is set.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using VitalSigns.Core;

namespace VitalSigns.Adapters;

/// <summary>The player's vitals, read off the game; null while there is no player.</summary>
internal static class VitalsReader
{
    /// <param name="withDetails">Details are gathered only for the extended tooltips.</param>
    public static Vitals? Read(bool isChinese, bool withDetails)
    {
        BattleLogicWorld? world = GameSingleton.Existing<BattleLogicWorld>();
        ConfigManager? config = GameSingleton.Existing<ConfigManager>();
        // The world gives the player and the clock; the config gives the buff rules and item
        // names, so neither can be missing.
        if (world?.Player == null || config == null) return null;

        PlayerModel player = world.Player;
        int now = world._GameTimeManager.GetTotalSeconds();
        // This order fixes the stat index used below and in every rule's Gain and Loss arrays: 0
        // Satiety, 1 Morale, 2 Stamina, 3 Life.
        StatModel[] stats = { player.Satiety, player.Morale, player.Stamina, player.Life };
        // Buffs without a config are dropped here, before anything reads buff.config.
        List<BuffArgs> running = player.Buffs.buffArgsMap.Values.Where(buff => buff?.config != null).ToList();
        // The first running buff tagged as a suppressor, if any, marks every suppressible buff as
        // suppressed.
        BuffArgs? suppressor = running.FirstOrDefault(buff => BuffBook.HasTag(buff.config, BuffBook.SuppressorTag));

        var buffs = new List<BuffTime>();
        var rules = new Dictionary<int, BuffRule>();
        foreach (BuffArgs buff in running)
        {
            int id = buff.config.ID;
            BtArgs? effect = world._BTEffectManager.GetBtArgsById(buff.EffectBtArgsID);
            bool isSuppressed = suppressor != null && BuffBook.HasTag(buff.config, BuffBook.SuppressibleTag);
            // A buff whose effect is not found gets a length of 0.
            buffs.Add(new BuffTime(id, buff.TimeEndTime, (int)(effect?.MaxLifeDuration ?? 0), buff.Layers, isSuppressed));
            // Buffs without a rule are still listed but add nothing to the ratios.
            if (BuffBook.Rule(config, id, isChinese) is { } rule) rules[id] = rule;
        }

        // Each running, unsuppressed buff with a rule, with its layers.
        List<(BuffRule Rule, int Layers)> acting = buffs
            .Where(buff => !buff.IsSuppressed && rules.ContainsKey(buff.ConfigId))
            .Select(buff => (rules[buff.ConfigId], Math.Max(1, buff.Layers))).ToList();
        // Per stat, buff gain is the sum of rule gain times layers, with layers below 1 counted as
        // 1: acting buffs with Satiety gain 0.1 at 2 layers and 0.05 at 0 layers give 0.25.
        StatRatios[] ratios = stats.Select((stat, i) => new StatRatios(
            acting.Sum(a => a.Rule.Gain[i] * a.Layers), acting.Sum(a => a.Rule.Loss[i] * a.Layers),
            stat.NaturalGain, stat.NaturalLoss)).ToArray();

        BagModel bag = player.Bag;
        // Well Fed is shown only while WellFedFrom is not negative and the game has a Well Fed
        // rule, whose max goes into the line.
        WellFedLine? wellFed = player.WellFedFrom >= 0 && GameTexts.WellFedRule() is { } wellFedRule
            ? new WellFedLine(player.WellFedFrom, player.WellFedUntil, wellFedRule.max)
            : null;

        Details? details = null;
        if (withDetails)
        {
            double coldFactor = BuffBook.ColdFactor(config, buffs.Select(buff => buff.ConfigId));
            // Distinct gives one count per item, even when it cures or suppresses several buffs.
            List<ItemCount> items = rules.Values.SelectMany(rule => rule.Cures.Concat(rule.Suppressors)).Distinct()
                .Select(id =>
                {
                    (string name, string icon) = BuffBook.Item(config, id, isChinese);
                    return new ItemCount(id, name, icon, bag.GetItemCount(id));
                })
                .ToList();
            // Satiety is stat 0 and Morale stat 1; food tiers count from 1.
            List<FoodMod> foodMods = new();
            // A tier whose summed modifier is zero is left out, so an empty list means no food
            // effect.
            for (int food = 0; food < BuffRule.FoodTypes; food++)
            {
                double satiety = acting.Sum(a => a.Rule.SatietyFood[food] * a.Layers);
                double morale = acting.Sum(a => a.Rule.MoraleFood[food] * a.Layers);
                if (satiety != 0) foodMods.Add(new FoodMod(0, food + 1, satiety));
                if (morale != 0) foodMods.Add(new FoodMod(1, food + 1, morale));
            }
            // The suppressor's name is empty when there is none or it has no rule.
            details = new Details(
                stats.Select(stat => (double)stat.Max).ToList(),
                ComingLoss.Of(now, buffs, rules, coldFactor, ratios.Select(r => r.Loss).ToList()),
                rules.Values.OrderBy(rule => rule.Id).ToList(),
                coldFactor,
                items,
                suppressor != null ? BuffBook.Rule(config, suppressor.config.ID, isChinese)?.Name ?? "" : "",
                BuffBook.Foods(config, isChinese),
                foodMods,
                GainSources.Of(acting.SelectMany(a => Enumerable.Range(0, BuffRule.Stats)
                    .Select(stat => (stat, a.Rule.Name, a.Rule.Gain[stat] * a.Layers))), BuffRule.Stats));
        }

        // Fitness is rounded to whole numbers, while the stat levels keep their float values.
        return new Vitals(
            ratios,
            buffs,
            now,
            new CarryWeight(bag.GetCarryWeight(), bag.GetCarryWeightMax(), bag.GetOverweight()),
            wellFed,
            details,
            new FitnessReading((int)Math.Round(player.Fitness.Value), (int)Math.Round(player.Fitness.Max)),
            stats.Select(stat => new StatLevel(stat.Value, stat.Max)).ToList());
    }
}
