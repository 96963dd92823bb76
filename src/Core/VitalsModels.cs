using System.Collections.Generic;

namespace VitalSigns.Core;

/// <summary>One stat's accumulated ratios.</summary>
public readonly record struct StatRatios(
    double Gain,
    double Loss,
    double NaturalGain,
    double NaturalLoss);

/// <summary>One active BuffArgs, flattened to primitives. <paramref name="Duration"/>
/// is the buff's <c>remainTime</c>. Layers is 1 for single-stack effects.</summary>
/// ConfigId stays an int — the ui resolves it against Config_Buff.
public readonly record struct BuffTime(
    int ConfigId,
    int EndsAt,
    int Duration,
    int Layers = 1,
    bool IsSuppressed = false);

/// <summary>Currently carried weight and the two encumbrance thresholds. Read off
/// BagModel via GetCarryWeight / GetCarryWeightMax / GetOverweight; overload tinting
/// derives from those, never from item entries.</summary>
public readonly record struct CarryWeight(
    int Carried,
    int Max,
    int Overweight);

/// <summary>Game-local (UTC+8) datetime bounds the well-fed bar covers (see
/// BuffApi.GetWellFedCalories for why the clock offset): +60 kcal/hour from From,
/// accruing until Until (or now, whichever is sooner). The client renders against
/// its own clock so the bar keeps accruing between 100 ms polls.</summary>
public readonly record struct WellFedLine(int From, int Until, int Max);

/// <summary>
/// The vitals window's entire state, in game-native units. The ui turns this into
/// percentages/deltas/history; this layer does no arithmetic, so nothing here can
/// start pretending it's a health percentage.
/// </summary>
public sealed record Vitals(
    IReadOnlyList<StatRatios> Stats,
    IReadOnlyList<BuffTime> Buffs,
    int Now,
    CarryWeight? Weight,
    WellFedLine? WellFed,
    Details? Details = null,
    FitnessReading? Fitness = null,
    IReadOnlyList<StatLevel>? Levels = null);

/// <summary>Only sent while the vitals window is open — gathering every hint field
/// per stat calls into player systems the always-on loop shouldn't touch (tooltip
/// callers defer initialisation off the per-stat path for exactly this reason).</summary>
public readonly record struct FitnessReading(int Value, int Max);

/// <summary>One bag-level row: config id, localised name, icon path, total count.</summary>
public readonly record struct ItemCount(int Id, string Name, string Icon, int Count);
