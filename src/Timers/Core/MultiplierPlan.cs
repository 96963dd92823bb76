using System;
using System.Collections.Generic;
using System.Linq;

namespace VitalSigns.Timers.Core;

/// <summary>What a buff's multiplier was taken from.</summary>
public enum Source
{
    /// <summary>No multiplier of its own: the good or bad number decided it.</summary>
    Global,
    /// <summary>Its category had a multiplier.</summary>
    Category,
    /// <summary>Its own ID was listed.</summary>
    Buff,
}

/// <param name="Value">The multiplier that buff takes effect with.</param>
/// <param name="Source">The highest-priority entry it was set by.</param>
public readonly record struct Resolved(double Value, Source Source);

/// <summary>The clock-time multipliers, with the clamping rules of <see cref="Limits"/> applied
/// once when the plan is built.</summary>
public sealed class MultiplierPlan
{
    /// <summary>The number of duration categories, and the length <see cref="Categories"/> always is.</summary>
    public const int CategoryCount = 7;

    private readonly double?[] _categories;
    private readonly Dictionary<int, double> _buffs;

    public MultiplierPlan(
        double good,
        double bad,
        IReadOnlyList<double?> categories,
        IReadOnlyDictionary<int, double> buffs)
    {
        // The discarded flags mean out-of-range input is quietly clamped here; only the file
        // reader reports a change.
        Good = Limits.Global(good, out _);
        Bad = Limits.Global(bad, out _);

        _categories = new double?[CategoryCount];
        // A shorter list leaves the remaining categories null, and entries past CategoryCount are
        // ignored, so _categories always has exactly 7 slots.
        for (int i = 0; i < CategoryCount && i < categories.Count; i++)
            _categories[i] = categories[i] is { } multiplier ? Limits.Override(multiplier, out _) : null;

        // The dictionary is copied, so later changes to the caller's map do not reach the plan. An
        // entry that Override drops (0, negative or NaN) is left out entirely, so it never shadows
        // its category.
        _buffs = new Dictionary<int, double>();
        foreach (var (id, multiplier) in buffs)
            if (Limits.Override(multiplier, out _) is { } kept)
                _buffs[id] = kept;
    }

    public double Good { get; }
    public double Bad { get; }

    /// <summary>The category entries, by category index.</summary>
    public IReadOnlyList<double?> Categories => _categories;

    /// <summary>The buffs carrying a number of their own, already clamped.</summary>
    public IReadOnlyDictionary<int, double> Buffs => _buffs;

    /// <summary>What a buff's multiplier is, and which entry decided it — highest first: its own ID,
    /// then its category, then the good or bad number.</summary>
    public Resolved For(BuffKind buff)
    {
        if (_buffs.TryGetValue(buff.Id, out var own)) return new Resolved(own, Source.Buff);
        // A category outside 0–6, such as -1, skips the lookup instead of throwing, and falls
        // through to the good or bad number.
        if (buff.Category is >= 0 and < CategoryCount && _categories[buff.Category] is { } category)
            return new Resolved(category, Source.Category);
        // The global step always answers, so For never fails. For example, a bad buff with no
        // entries gets Bad.
        return new Resolved(buff.IsGood ? Good : Bad, Source.Global);
    }

    /// <summary>Whether any multiplier is other than one.</summary>
    public bool ChangesAnything =>
        !Limits.IsOne(Good)
        || !Limits.IsOne(Bad)
        || _categories.Any(c => c is { } multiplier && !Limits.IsOne(multiplier))
        || _buffs.Values.Any(v => !Limits.IsOne(v));

    /// <summary>The same plan with its own-ID entries swapped.</summary>
    public MultiplierPlan WithBuffs(IReadOnlyDictionary<int, double> buffs) =>
        new(Good, Bad, _categories, buffs ?? throw new ArgumentNullException(nameof(buffs)));

    /// <summary>The plan under which nothing changes.</summary>
    public static readonly MultiplierPlan Unchanged =
        new(Limits.Default, Limits.Default, new double?[CategoryCount], new Dictionary<int, double>());
}
