namespace VitalSigns.Core;

/// <summary>
/// One buff's rules: its per-stat effects, food modifiers, cures and suppressors.
/// Nothing here reads the game.
/// </summary>
public sealed record BuffRule(
    int Id,
    string Name,
    bool IsGood,
    bool IsCold,
    bool IsSuppressible,
    double Interval,
    IReadOnlyList<double> Every,
    IReadOnlyList<double> AtStart,
    IReadOnlyList<double> AtEnd,
    IReadOnlyList<double> Max,
    IReadOnlyList<double> Gain,
    IReadOnlyList<double> Loss,
    double Speed,
    IReadOnlyList<double> SatietyFood,
    IReadOnlyList<double> MoraleFood,
    IReadOnlyList<int> Cures,
    IReadOnlyList<int> Suppressors)
{
    /// <summary>The number of stats in each per-stat list.</summary>
    public const int Stats = 4;

    /// <summary>The number of food types in each per-food list.</summary>
    public const int FoodTypes = 11;
}
