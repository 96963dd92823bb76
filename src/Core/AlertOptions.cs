namespace VitalSigns.Core;

/// <summary>
/// Which stats' messages to show, and how low is low enough to warn about.
/// </summary>
public sealed record AlertOptions
(
    bool Satiety = true,
    bool Morale = true,
    bool Stamina = true,
    bool Life = true,
    bool Fitness = true,
    int LowAt = AlertOptions.DefaultLowAt
)
{
    /// <summary>
    /// Lies within MinLowAt to MaxLowAt.
    /// </summary>
    public const int DefaultLowAt = 20;

    /// <summary>The lowest the threshold can be set to.</summary>
    public const int MinLowAt = 5;

    /// <summary>The highest the threshold can be set to.</summary>
    public const int MaxLowAt = 90;

    /// <summary>
    /// Any stat not listed, Fitness included, maps to Fitness.
    /// </summary>
    public bool IsOn(AlertStat stat) => stat switch
    {
        AlertStat.Satiety => Satiety,
        AlertStat.Morale  => Morale,
        AlertStat.Stamina => Stamina,
        AlertStat.Life    => Life,
        _                 => Fitness
    };
}
