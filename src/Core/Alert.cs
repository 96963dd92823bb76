namespace VitalSigns.Core;

/// <summary>
/// A stat that can raise an alert: the four meters and fitness.
/// </summary>
public enum AlertStat
{
    Satiety,
    Morale,
    Stamina,
    Life,
    Fitness
}

/// <summary>
/// How severe an alert is: low and near weakened are warnings, weakened is not.
/// </summary>
public enum AlertLevel
{
    Low,
    NearWeakened,
    Weakened
}

/// <summary>
/// One alert that is now happening: what stat, how severe, and its current value.
/// </summary>
public readonly record struct Alert(AlertStat Stat, AlertLevel Level, int Value, int Max);

/// <summary>
/// Watches the stats and decides when to alert. An alert fires when a stat or fitness
/// moves into a worse zone than the one recorded. Easing back past the rearm margin
/// records the better zone without an alert. The first sample after a reset raises
/// nothing: there was nothing to compare it with. Not thread-safe.
/// </summary>
public sealed class AlertWatch
{
    /// <summary>Fitness below this is weakened.</summary>
    public const int WeakenedBelow = 30;

    /// <summary>Fitness below this is near weakened.</summary>
    public const int NearWeakenedBelow = 40;

    /// <summary>Percentage points a stat must rise past its limit to re-arm.</summary>
    public const double StatRearm = 5.0;

    /// <summary>Points fitness must rise past a threshold to re-arm.</summary>
    public const int FitnessRearm = 2;

    /// <summary>The four meters and fitness.</summary>
    private const int Stats = 5;

    /// <summary>Whether a sample has been taken since the last reset.</summary>
    private bool _hasReading;

    /// <summary>The recorded zone of each stat, fitness last.</summary>
    private readonly int[] _zones = new int[Stats];

    /// <summary>No record of where anything stood, so the next sample raises nothing.</summary>
    public void Reset()
    {
        _hasReading = false;
        Array.Clear(_zones);
    }

    /// <summary>
    /// The alerts raised by this sample. A <see langword="null"/> <paramref name="levels"/>
    /// resets the watch. <paramref name="fitness"/> is <see langword="null"/> while there
    /// is no fitness reading.
    /// </summary>
    public IReadOnlyList<Alert> Step(IReadOnlyList<StatLevel>? levels, FitnessReading? fitness, AlertOptions options)
    {
        if (levels is null)
        {
            Reset();
            return [];
        }

        var alerts = new List<Alert>();
        var isFirst = !_hasReading;
        _hasReading = true;

        // Only the first four entries are read; an entry's position is its stat, in AlertStat
        // order, so the list must follow that order.
        for (var index = 0; index < levels.Count && index < 4; index++)
        {
            var level = levels[index];
            if (level.Max <= 0)
            {
                continue; // no usable maximum: no reading.
            }

            // Worked example: 30 of 150 gives 20 percent.
            var percent = level.Value / level.Max * 100.0;
            var zone = StatZone(percent, options.LowAt);
            // The zone five points lower decides re-arming. With LowAt 20, a stat at 22 is zone 0
            // but armed zone 1, so it stays recorded as low. Only at 25.1 or more is it recorded
            // back to zone 0.
            var armed = StatZone(percent - StatRearm, options.LowAt);
            // The zone is recorded even when this stat's alert is switched off, so switching it on
            // later does not fire for a drop that already happened.
            if (Move(index, zone, armed, isFirst) && options.IsOn((AlertStat)index))
            {
                alerts.Add(new Alert((AlertStat)index, AlertLevel.Low, (int)Math.Round(level.Value), (int)Math.Round(level.Max)));
            }
        }

        // A fitness reading with no positive maximum is skipped and keeps its recorded zone.
        if (fitness is { Max: > 0 } reading)
        {
            var zone = FitnessZone(reading.Value);
            // Worked example: at 41, the value minus 2 is 39, which is zone 1, so near weakened
            // stays recorded. At 42 or more it is recorded back to zone 0.
            if (Move((int)AlertStat.Fitness, zone, FitnessZone(reading.Value - FitnessRearm), isFirst) && options.Fitness)
            {
                alerts.Add(new Alert(
                    AlertStat.Fitness,
                    zone == 2 ? AlertLevel.Weakened : AlertLevel.NearWeakened,
                    reading.Value,
                    reading.Max));
            }
        }

        return alerts;
    }

    /// <summary>
    /// Records a stat's zone. The first sample only records. A move to a worse zone is
    /// recorded and reported; a rearmed zone better than the recorded one is recorded
    /// without a report.
    /// </summary>
    private bool Move(int stat, int zone, int rearmed, bool isFirst)
    {
        // Before any sample every recorded zone is 0, and the first sample overwrites it.
        var armedZone = _zones[stat];
        if (isFirst)
        {
            _zones[stat] = zone;
            return false;
        }

        // Dropping from zone 1 straight to zone 2 fires again, at the weakened level.
        if (zone > armedZone)
        {
            _zones[stat] = zone;
            return true;
        }

        // Recovery only ever moves toward better zones and never reports.
        if (rearmed < armedZone)
        {
            _zones[stat] = rearmed;
        }

        return false;
    }

    /// <summary>Zone 1 at or below the stat's limit, zone 0 above it.</summary>
    private static int StatZone(double percent, int lowAt)
    {
        return percent <= lowAt ? 1 : 0;
    }

    /// <summary>Zone 2 weakened, 1 near weakened, 0 fine.</summary>
    private static int FitnessZone(int value)
    {
        return value is < WeakenedBelow ? 2 : value < NearWeakenedBelow ? 1 : 0;
    }
}
