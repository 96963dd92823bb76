namespace VitalSigns.Core;

/// <summary>
/// A stat's current value and the most it can currently reach.
/// </summary>
public readonly record struct StatLevel(double Value, double Max);
