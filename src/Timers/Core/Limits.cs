using System;

namespace VitalSigns.Timers.Core;

/// <summary>The bounds every display multiplier is held to.
/// Pure numeric rules: no Unity, and testable without the game on Windows.</summary>
public static class Limits
{
    /// <summary>The lowest a multiplier is taken as: 1/10 of the real duration.</summary>
    public const double Min = 0.1;

    /// <summary>The highest: 100 times the real duration.</summary>
    public const double Max = 100;

    /// <summary>The game's real duration.</summary>
    public const double Default = 1;

    /// <summary>At or below this a number is not taken as a multiplier.</summary>
    public const double UseAbove = 0;

    /// <summary>The seconds in a day.</summary>
    public const double SecondsPerDay = 86400;

    /// <summary>The most seconds one part of a timer is written with.</summary>
    public const double MaxPartSeconds = 43200000;

    /// <summary>A difference that is float rounding, not a change.</summary>
    private const double Same = 1e-9;

    /// <summary>The value a good or bad multiplier is held to, and whether <paramref name="value"/>
    /// was changed to become one — a non-number (a NaN) becomes <see cref="Default"/>, and anything
    /// outside <see cref="Min"/>–<see cref="Max"/> is clamped.</summary>
    public static double Global(double value, out bool wasChanged)
    {
        // Math.Clamp passes a NaN through, so NaN is tested for first. Infinities are clamped, to
        // 100 or 0.1.
        var safe = double.IsNaN(value) ? Default : Math.Clamp(value, Min, Max);
        // Equals is used because it is true for two NaNs, unlike ==. Clamping 150 gives 100, so
        // wasChanged is true.
        wasChanged = !safe.Equals(value);
        return safe;
    }

    /// <summary>The value an override takes effect as, or <c>null</c> for a value that is not a
    /// multiplier.
    /// <para>0 is dropped without counting as a change; a NaN or a negative is dropped and counts
    /// as one.</para>
    /// <para>Anything else is clamped to <see cref="Min"/>–<see cref="Max"/>, and
    /// <paramref name="wasChanged"/> says whether that altered it.</para></summary>
    public static double? Override(double value, out bool wasChanged)
    {
        // Zero means "no entry", so it is dropped without a problem line. Negative zero also
        // equals 0 here.
        if (value == 0)
        {
            wasChanged = false;
            return null;
        }

        // This runs after the zero check, so only a truly negative value or a NaN reaches it.
        // Either one is dropped rather than clamped.
        if (double.IsNaN(value) || value < 0)
        {
            wasChanged = true;
            return null;
        }

        // A tiny positive such as 0.001 is raised to 0.1 and counts as changed.
        var safe = Math.Clamp(value, Min, Max);
        wasChanged = !safe.Equals(value);
        return safe;
    }

    /// <summary>Whether <paramref name="multiplier"/> is an identity.</summary>
    public static bool IsOne(double multiplier) => Math.Abs(multiplier - Default) < Same;
}
