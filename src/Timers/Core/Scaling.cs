/*
 * Rescales timer parts by a multiplier and caps results at Limits.MaxPartSeconds. Ratio, Bonus and
 * Passed return NaN or infinite input, or any multiplier Limits.IsOne accepts, unchanged.
 */
using System;

namespace VitalSigns.Timers.Core;

public static class Scaling
{
    public static float Ratio(float ratio, double multiplier, float baseSeconds) {
        if (!IsUsable(ratio) || Limits.IsOne(multiplier))
            return ratio;
        // The ratio is an offset from 1, so 1+ratio is what gets scaled. With ratio 0.5 and
        // multiplier 2, gross is 1.5, scaled is 3, and the result is 2.
        var gross = 1.0 + ratio;
        if (gross <= 0) return ratio;

        double scaledSeconds = gross * multiplier;
        // Caps the factor so that baseSeconds times it stays within the limit.
        if (baseSeconds > 0 && baseSeconds * scaledSeconds > Limits.MaxPartSeconds)
            scaledSeconds = Limits.MaxPartSeconds / baseSeconds;
        return (float)(scaledSeconds - 1.0);
    }

    public static float Bonus(float seconds, double multiplier) =>
        !IsUsable(seconds) || Limits.IsOne(multiplier) ? seconds
            : (float)Math.Clamp(seconds * multiplier, -Limits.MaxPartSeconds, Limits.MaxPartSeconds);

    public static float Passed(float seconds, double multiplier) =>
        !IsUsable(seconds) || seconds <= 0 || Limits.IsOne(multiplier) ? seconds
            : (float)Math.Min(seconds * multiplier, Limits.MaxPartSeconds);

    public static double? Remaining(
        double remainingSeconds, double from, double to) {
        if (double.IsNaN(remainingSeconds) || remainingSeconds <= 0 ||
            from <= 0 || to <= 0) return null;
        // Time left scales by to/from, so 10 s going from 1 to 2 gives 20 s. Null means nothing
        // changes.
        var inverse = to / from;
        return Limits.IsOne(inverse)
            ? null : Math.Min(remainingSeconds * inverse, 8.64e+07);
    }

    public static double Total(
        double baseSeconds, double ratio, double bonus) =>
        baseSeconds * (1.0 + ratio) + bonus;

    private static bool IsUsable(float value) =>
        !float.IsNaN(value) && !float.IsInfinity(value);
}
