namespace VitalSigns.Core;

/// <summary>
/// Percentages that size the buff row and the buff tooltip on screen.
/// </summary>
public static class BarSize
{
    /// <summary>The default row size, 80%.</summary>
    public const int Default = 80;

    /// <summary>The default tooltip size, also 80%.</summary>
    public const int TooltipDefault = 80;

    /// <summary>Lower bound of the range; out-of-range values clamp.</summary>
    public const int Min = 50;

    /// <summary>Upper bound of the range.</summary>
    public const int Max = 150;

    /// <summary>A percent as a zoom factor, clamped to the 50-150 range.</summary>
    public static double Zoom(int percent)
    {
        // Worked example: 200 clamps to 150 and gives 1.5; 80 gives 0.8; 10 clamps to 50 and gives
        // 0.5.
        return Math.Clamp(percent, Min, Max) / 100.0;
    }
}
