namespace VitalSigns.Timers.Core;

/// <summary>Whether a timer is shown.</summary>
public static class Scope
{
    /// <summary>A buff shows its clock only when it is not hidden and its seconds are finite and
    /// positive.</summary>
    public static bool IsTimedVisible(bool isHidden, float baseSeconds) =>
        !isHidden && baseSeconds > 0f && !float.IsInfinity(baseSeconds);
}
