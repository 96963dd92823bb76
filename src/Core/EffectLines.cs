/*
 * Flattens a buff rule into tagged lines, one per nonzero entry, in EffectKind order. Each of the
 * six per-stat arrays gives lines indexed by stat, Speed gives a single line at index 0, and the
 * two food arrays give lines indexed from 1.
 */
namespace VitalSigns.Core;

/// <summary>
/// PageData maps each member to a letter by its position, so a new or moved member must be matched
/// there.
/// </summary>
public enum EffectKind
{
    Every,
    Start,
    End,
    Max,
    Gain,
    Loss,
    Speed,
    SatietyFood,
    MoraleFood,
}

public readonly record struct EffectLine(EffectKind Kind, int Index, double Value);

// A rule's effect lines, every clock at cold rate when the buff is a cold one.
// Zero lines are left out.
public static class EffectLines
{
    public static IReadOnlyList<EffectLine> Of(BuffRule rule, double coldFactor)
    {
        var lines = new List<EffectLine>();
        // With no interval the rule never ticks, so its Every values send no lines at all.
        if (rule.Interval > 0)
        {
            Add(lines, EffectKind.Every, rule.Every, rule.IsCold ? coldFactor : 1);
        }
        Add(lines, EffectKind.Start, rule.AtStart, 1);
        Add(lines, EffectKind.End, rule.AtEnd, 1);
        Add(lines, EffectKind.Max, rule.Max, 1);
        Add(lines, EffectKind.Gain, rule.Gain, 1);
        Add(lines, EffectKind.Loss, rule.Loss, 1);
        if (rule.Speed != 0)
        {
            lines.Add(new EffectLine(EffectKind.Speed, 0, rule.Speed));
        }
        AddFood(lines, EffectKind.SatietyFood, rule.SatietyFood);
        AddFood(lines, EffectKind.MoraleFood, rule.MoraleFood);
        return lines;
    }

    private static void Add(List<EffectLine> lines, EffectKind kind,
        IReadOnlyList<double> values, double scale)
    {
        for (int i = 0; i < values.Count; i++)
        {
            if (values[i] != 0)
            {
                lines.Add(new EffectLine(kind, i, values[i] * scale));
            }
        }
    }

    private static void AddFood(List<EffectLine> lines, EffectKind kind,
        IReadOnlyList<double> values)
    {
        for (int i = 0; i < values.Count; i++)
        {
            if (values[i] != 0)
            {
                // Food indices are one-based: the first entry goes out as index 1.
                lines.Add(new EffectLine(kind, i + 1, values[i]));
            }
        }
    }
}
