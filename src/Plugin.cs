/*
 * Sets up the Vital Signs plugin at load: it binds every BepInEx config entry, builds the HUD
 * page's display and alert options from them, starts the per-frame tickers and installs the buff
 * timer hooks. Load creates a VsLog first, so every later step writes through the same log
 * delegate. It then keeps Options and Alerts on the VsPage rebuilt whenever a Display or Alerts
 * entry changes. StartTimers binds the multiplier entries and patches buff code, returning null
 * when the buff hooks fail; the Enabled watcher then switches only the page and the TabTicker
 * flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using VitalSigns.Adapters;
using VitalSigns.Core;
using VitalSigns.Timers.Adapters;

namespace VitalSigns;

/// <summary>
/// The toolkit named by OptionalLive is a hard dependency at its stated version, while the mod
/// manager is a soft one: BepInEx still loads this plugin when that manager is absent.
/// </summary>
[BepInPlugin(Guid, "Vital Signs", Version)]
[BepInDependency(OptionalLive.ToolkitGuid, OptionalLive.ToolkitVersion)]
[BepInDependency(ModManagerGuid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BasePlugin
{
    /// <summary>
    /// Guid also prefixes the two Harmony instance ids built in StartTimers, so changing it changes
    /// those ids too.
    /// </summary>
    private const string Guid = "com.dev.survivallog.vitalsigns";
    private const string Version = "0.7.5";
    /// <summary>
    /// Identifies another plugin that may draw a Fitness bar; only its presence and version are
    /// read, inside the callback given to VsPage.
    /// </summary>
    private const string FitnessBarGuid = "com.dev.survivallog.fitnessbar";
    private const string ModManagerGuid = "com.dev.survivallog.modmanager";
    /// <summary>
    /// Resolved under the BepInEx config folder and handed to Multipliers as its file path.
    /// </summary>
    private const string TimersFileName = "VitalSigns.Timers.json";

    // Timer categories: the config key, then the English and Chinese descriptions.
    private static readonly (string Key, string English, string Chinese)[] Categories =
    {
        ("Calm", "calm buffs (Tranquility, Steady Focus)", "平静类状态（如「宁静」）"),
        ("FoodAndSickness", "food and sickness buffs (Satiety, sweets, poisoning, diarrhea)", "饮食与疾病类状态（如「饱腹」、甜食、中毒、腹泻）"),
        ("Mood", "mood buffs (Vim and Vigor, Wish Fulfilled, Lonely)", "心态类状态（如「孤独」）"),
        ("EnergyAndSleep", "energy and sleep buffs (Sweet Dreams, Sore Muscles, Energy Drink)", "精力与睡眠类状态（如「肌肉酸痛」、「功能饮料-兴奋」）"),
        ("ExerciseAndWeather", "exercise and weather buffs (Athlete, Vigorous Exercise, Drowned Rat)", "运动与天气类状态（如「活力运动」、「暴雨潮湿」）"),
        ("HealthAndInjury", "health and injury buffs (Bleeding, Severely Infected, Wind Chill)", "健康与伤病类状态（如「受伤流血」、「重度感染」、「风寒」）"),
        ("Exploration", "exploration buffs (Knuckle Down, Rest and Recovery, Fine Haul)", "探索类状态（如「休养生息」）"),
    };

    /// <summary>
    /// Order matters: the log exists before anything reports, the page exists before the option
    /// watchers write to it, and StartTimers runs before the Enabled watcher so that watcher knows
    /// whether timers started.
    /// </summary>
    public override void Load()
    {
        // Master switch, read once for the startup log line and StartTimers, then followed live by
        // the watcher at the end of Load.
        ConfigEntry<bool> on = Config.Bind("VitalSigns", "Enabled", true,
            new ConfigDescription("Show more on the HUD: how each stat's gains and losses are scaled, shading for the " +
                "losses still to come, the Well Fed lines on the Satiety bar, a timer stripe on each buff that ends, " +
                "buff effects and cures in the tooltips, the weight you carry on the Inventory button and a Fitness " +
                "bar under the Life bar. Also applies the buff time multipliers and shows the low stat warnings. Off: " +
                "everything the mod draws goes away, no warnings show and every buff goes back to the game's own time." +
                "\n在屏幕上显示更多信息：各项属性的增减倍率、即将扣除数值的阴影、「饱腹」条上的「饱腹富余」界线、每个有时限的状态上的" +
                "计时条、提示中的状态效果与解药，「背包」按钮上的当前负重，以及「生命」条下方的健康条。同时应用状态持续时间倍数并显示属性偏低提醒。关闭后本模组显示的" +
                "内容全部消失，不再提醒，所有状态恢复游戏原本的时间。"));

        // Writes go both to the BepInEx log source and to vital-signs.log under the BepInEx root;
        // log.Write is the delegate passed everywhere else.
        VsLog log = new(Log, Path.Combine(BepInEx.Paths.BepInExRootPath, "vital-signs.log"));
        log.Write($"===== Vital Signs {Version} started" + (on.Value ? "" : ": off, VitalSigns/Enabled is false"));

        // The lookup runs each time the callback is invoked; when the other Fitness bar plugin is
        // not loaded, or has no version, OtherFitnessBar.Draws gets null.
        VsPage page = new(log.Write, () =>
            OtherFitnessBar.Draws(IL2CPPChainloader.Instance.Plugins.TryGetValue(FitnessBarGuid, out BepInEx.PluginInfo info)
                ? info.Metadata.Version?.ToString() : null));
        DisplaySettings display = DisplayEntries();
        AlertSettings alerts = AlertEntries();
        // Each watcher rebuilds a whole snapshot from every entry of its group, so changing one
        // entry, e.g. BarSize from 100 to 120, replaces Options with a new record holding all
        // current values.
        OptionalLive.Watch(() => page.Options = ReadOptions(display), display.All);
        OptionalLive.Watch(() => page.Alerts = ReadAlerts(alerts), alerts.All);

        // The statics are filled before AddComponent creates the ticker, so they are already set
        // when it runs.
        VsTicker.Log = log.Write;
        VsTicker.Page = page;
        AddComponent<VsTicker>();

        // Null when the buff hooks could not be applied; there are then no multipliers to switch.
        Multipliers? settings = StartTimers(on.Value, log.Write);

        // Stays null until the watcher first runs, so that first call only records the state: it
        // neither reapplies multipliers nor logs a toggle, since StartTimers already set the
        // initial IsOn.
        bool? wasOn = null;
        OptionalLive.Watch(on, isOn =>
        {
            page.IsOn = isOn;
            TabTicker.IsOn = isOn;
            if (settings != null)
            {
                settings.IsOn = isOn;
                // Apply runs only on a real change, e.g. true then false, which per the Enabled
                // text puts every buff back on the game's own time; repeating the same value does
                // nothing.
                if (wasOn.HasValue && wasOn.Value != isOn) settings.Apply();
            }
            if (wasOn.HasValue && wasOn.Value != isOn)
                log.Write(isOn ? "turned on" : "turned off: the HUD goes back to the game's own, and every buff to its own time");
            wasOn = isOn;
        });
    }

    /// <summary>
    /// When BuffHooks.Apply reports failure, this returns null before any watcher, page message
    /// patch or TabTicker is set up, though the config entries are already bound.
    /// </summary>
    private Multipliers? StartTimers(bool isOn, Action<string> log)
    {
        ConfigEntry<float> good = Global("GlobalGood", "good buffs", "增益状态");
        ConfigEntry<float> bad = Global("GlobalBad", "bad buffs (debuffs)", "负面状态");

        // One entry per row of Categories, in the same order, passed to Multipliers as a list.
        List<ConfigEntry<float>> categories = Categories.Select(c => Category(c.Key, c.English, c.Chinese)).ToList();

        Multipliers settings = new(good, bad, categories, Path.Combine(Paths.ConfigPath, TimersFileName), log);
        if (!BuffHooks.Apply(new Harmony(Guid + ".buffs"), log)) return null;

        // IsOn is set before the watcher is registered, so any Apply it triggers sees the current
        // switch.
        settings.IsOn = isOn;
        // A change to any multiplier entry reapplies the multipliers; per the entry text, buffs
        // already running change too.
        OptionalLive.Watch(settings.Apply, settings.Entries.ToArray<ConfigEntryBase>());
        // A separate Harmony id from the buff hooks keeps these patches under their own instance.
        PageMessages.Apply(new Harmony(Guid + ".timers"), log);

        // TabTicker statics are filled before the component is added, as with VsTicker.
        TabTicker.Page = new WebPage(log);
        TabTicker.Settings = settings;
        TabTicker.Log = log;
        AddComponent<TabTicker>();
        return settings;
    }

    /// <summary>
    /// The range 0.1 to 100 with default 1 keeps a global multiplier above zero, unlike the
    /// category entries.
    /// </summary>
    private ConfigEntry<float> Global(string key, string english, string chinese) => Config.Bind("Timers", key, 1f,
        new ConfigDescription($"Multiplies how long {english} last. 1 is the game's time, 2 doubles it, " +
            $"0.5 halves it. A category or buff given its own multiplier uses that instead. Buffs already running " +
            $"change too.\n{chinese}的持续时间乘以这个倍数。1 为游戏原本的时间，2 为两倍，0.5 为一半。设置了自己倍数的类别或状态改用自己的倍数。" +
            $"正在生效的状态也会随之改变。", new AcceptableValueRange<float>(0.1f, 100f)));

    /// <summary>
    /// Default 0 means the category falls back to GlobalGood or GlobalBad; any value up to 100
    /// overrides them for that category.
    /// </summary>
    private ConfigEntry<float> Category(string key, string english, string chinese) => Config.Bind("TimerCategories", key, 0f,
        new ConfigDescription($"Multiplies how long {english} last, in place of GlobalGood and GlobalBad. 0 uses the " +
            $"global multipliers. A buff given its own multiplier uses that instead.\n{chinese}的持续时间乘以这个倍数，取代全局倍数。0 为使用全局倍数。设置了自己倍数的状态改用自己的倍数。",
            new AcceptableValueRange<float>(0f, 100f)));

    /// <summary>
    /// Reads each Display entry's current value into one Options record; called from the watcher in
    /// Load on every Display change.
    /// </summary>
    private static Options ReadOptions(DisplaySettings d) =>
        new(d.Weight.Value, d.Stripes.Value, d.Tooltips.Value, d.GameText.Value, d.Cures.Value,
            d.BarSize.Value, d.BuffSize.Value, d.Fitness.Value, d.TooltipSize.Value);

    /// <summary>
    /// LowAt is clamped again to MinLowAt..MaxLowAt, so AlertOptions always gets an in-range value:
    /// one below MinLowAt becomes MinLowAt, one above MaxLowAt becomes MaxLowAt.
    /// </summary>
    private static AlertOptions ReadAlerts(AlertSettings a) =>
        new(a.Satiety.Value, a.Morale.Value, a.Stamina.Value, a.Life.Value, a.Fitness.Value, Math.Clamp(a.LowAt.Value, AlertOptions.MinLowAt, AlertOptions.MaxLowAt));

    /// <summary>
    /// The six toggles go through Show and default to on; the three sizes are bound directly
    /// because they are int entries with a range.
    /// </summary>
    private DisplaySettings DisplayEntries()
    {
        ConfigEntry<bool> weight = Show("WeightReadout", "Show the weight you carry on the Inventory button, with a bar that marks where Overweight starts.", "在「背包」按钮上显示当前负重，并用横条标出「超重」的起点。");
        ConfigEntry<bool> stripes = Show("TimeStripes", "Show a stripe under each buff that ends, shrinking as its time runs out. It turns amber in the last 15%.", "在每个有时限的状态下方显示计时条，随剩余时间缩短，最后15%变为琥珀色。");
        ConfigEntry<bool> tooltips = Show("ExtendedTooltips", "Add details to the stat and buff tooltips: effect values, time left, layers, modifiers, food modifiers and the losses still to come.", "在属性和状态的提示中加入详细信息：效果数值、剩余时间、层数、倍率、食物倍率以及即将扣除的数值。");
        ConfigEntry<bool> gameText = Show("StatTooltipGameText", "Keep the game's own description at the bottom of the stat tooltips. Only applies when ExtendedTooltips is on.", "在属性提示底部保留游戏原有的说明。仅在开启 ExtendedTooltips 时生效。");
        ConfigEntry<bool> cures = Show("CuresInTooltips", "List the items that cure or suppress a debuff in its tooltip, with how many of each you have. Only applies when ExtendedTooltips is on.", "在负面状态的提示中列出可以治愈或压制它的物品，以及你拥有的数量。仅在开启 ExtendedTooltips 时生效。");
        ConfigEntry<bool> fitness = Show("FitnessBar", "Show a Fitness bar under the Life bar, with a hover box that says what Fitness does and how close you are to Weakened.", "在「生命」条下方显示健康条，悬停提示说明健康的作用以及距离「亚健康」还有多远。");
        // All three size entries share the BarSize.Min..Max range; only BarTooltipSize starts from
        // BarSize.TooltipDefault instead of BarSize.Default.
        ConfigEntry<int> barSize = Config.Bind("Display", "BarSize", BarSize.Default, new ConfigDescription(
            "How big the Satiety, Morale, Stamina, Life and Fitness bars are drawn, in percent of " +
            "the game's size, from 50 to 150. 100 is the game's size. Their hover boxes have their " +
            "own size, BarTooltipSize.\n「饱腹」「心情」「体力」「生命」和健康条的显示大小，为游戏原尺寸的百分比，范围 50 到 150。" +
            "100 为游戏原尺寸。属性条的悬停提示大小由 BarTooltipSize 单独设置。", new AcceptableValueRange<int>(BarSize.Min, BarSize.Max)));
        ConfigEntry<int> buffSize = Config.Bind("Display", "BuffSize", BarSize.Default, new ConfigDescription(
            "How big the buffs next to the bars are drawn, in percent of the game's size, from 50 " +
            "to 150. Their hover boxes grow and shrink with them. At the same number as BarSize " +
            "they sit in proportion to the bars. 100 is the game's size.\n属性条旁状态的显示大小，为游戏原尺寸的百分比，范围 50 到 150。" +
            "状态的悬停提示会一起缩放。与 BarSize 数值相同时，状态与属性条比例协调。100 为游戏原尺寸。", new AcceptableValueRange<int>(BarSize.Min, BarSize.Max)));
        ConfigEntry<int> tooltipSize = Config.Bind("Display", "BarTooltipSize", BarSize.TooltipDefault, new ConfigDescription(
            "How big the hover boxes of the Satiety, Morale, Stamina, Life and Fitness bars are " +
            "drawn, in percent of the game's size, from 50 to 150, whatever BarSize is. 100 is the game's size."
            + "\n「饱腹」「心情」「体力」「生命」和健康条悬停提示的显示大小，为游戏原尺寸的百分比，范围 50 到 150，不受 BarSize 影响。"
            + "100 为游戏原尺寸。", new AcceptableValueRange<int>(BarSize.Min, BarSize.Max)));
        return new DisplaySettings(weight, stripes, tooltips, gameText, cures, fitness, barSize, buffSize, tooltipSize);
    }

    /// <summary>
    /// Binds the Alerts section, whose entries ReadAlerts turns into one AlertOptions record.
    /// </summary>
    private AlertSettings AlertEntries()
    {
        // Local helper whose key doubles as the stat name in the English text, so renaming a key
        // changes its description too.
        ConfigEntry<bool> Stat(string key, string chinese) => Config.Bind("Alerts", key, true,
            new ConfigDescription($"Show a warning when {key} drops to LowAt percent of its maximum." +
                $"\n「{chinese}」降到上限的 LowAt 百分比时显示提醒。"));
        ConfigEntry<bool> satiety = Stat("Satiety", "饱腹");
        ConfigEntry<bool> morale = Stat("Morale", "心情");
        ConfigEntry<bool> stamina = Stat("Stamina", "体力");
        ConfigEntry<bool> life = Stat("Life", "生命");
        // Bound separately because its description gives fixed thresholds rather than LowAt.
        ConfigEntry<bool> fitness = Config.Bind("Alerts", "Fitness", true, new ConfigDescription(
            "Show a warning when Fitness drops below 40, close to Weakened, and again below 30, where you become Weakened." +
            "\n健康降到40以下（接近「亚健康」）时提醒，降到30以下（陷入「亚健康」）时再次提醒。"));
        ConfigEntry<int> lowAt = Config.Bind("Alerts", "LowAt", AlertOptions.DefaultLowAt, new ConfigDescription(
            "How low Satiety, Morale, Stamina or Life gets before it warns, in percent of the stat's maximum, from 5 to 90. " +
            "20 is where the game turns the bar red. A stat warns again only after it climbs 5 back over this." +
            "\n「饱腹」「心情」「体力」或「生命」降到多少时提醒，为该属性上限的百分比，范围 5 到 90。20 是游戏把属性条变红的位置。属性回升超过这个值 5 以上后才会再次提醒。",
            new AcceptableValueRange<int>(AlertOptions.MinLowAt, AlertOptions.MaxLowAt)));
        return new AlertSettings(satiety, morale, stamina, life, fitness, lowAt);
    }

    /// <summary>
    /// Every Display toggle defaults to true and joins the two language texts with a newline.
    /// </summary>
    private ConfigEntry<bool> Show(string key, string english, string chinese) => Config.Bind("Display", key, true,
        new ConfigDescription($"{english}\n{chinese}"));

    /// <summary>
    /// All builds a new array on each access; it must list every field, or a change to a left-out
    /// entry will not refresh Options.
    /// </summary>
    private sealed record DisplaySettings(ConfigEntry<bool> Weight, ConfigEntry<bool> Stripes, ConfigEntry<bool> Tooltips, ConfigEntry<bool> GameText, ConfigEntry<bool> Cures, ConfigEntry<bool> Fitness, ConfigEntry<int> BarSize, ConfigEntry<int> BuffSize, ConfigEntry<int> TooltipSize)
    {
        public ConfigEntryBase[] All => new ConfigEntryBase[] { Weight, Stripes, Tooltips, GameText, Cures, Fitness, BarSize, BuffSize, TooltipSize };
    }

    /// <summary>
    /// As with DisplaySettings, All must list every field for alert changes to reach the page.
    /// </summary>
    private sealed record AlertSettings(ConfigEntry<bool> Satiety, ConfigEntry<bool> Morale, ConfigEntry<bool> Stamina, ConfigEntry<bool> Life, ConfigEntry<bool> Fitness, ConfigEntry<int> LowAt)
    {
        public ConfigEntryBase[] All => new ConfigEntryBase[] { Satiety, Morale, Stamina, Life, Fitness, LowAt };
    }
}
