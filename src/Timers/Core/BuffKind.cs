namespace VitalSigns.Timers.Core;

/// <summary>What identifies a buff for its multiplier: its numeric ID, whether it is good (which
/// picks the good or bad multiplier), and its category.</summary>
public readonly record struct BuffKind(int Id, bool IsGood, int Category);
