namespace VitalSigns.Core;

public static class GainSources
{
    // Sources under 0.5% are dropped.
    private const double Smallest = 0.005;

    /// <summary>
    /// Parts with the same stat and name are summed into one source; a stat outside 0 to stats-1 or
    /// a part that is not finite is ignored.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<GainSource>> Of(
        IEnumerable<(int Stat, string Name, double Part)> parts, int stats)
    {
        var byStat = new List<GainSource>[stats];
        for (int i = 0; i < stats; i++)
        {
            byStat[i] = new List<GainSource>();
        }

        foreach ((int stat, string name, double part) in parts)
        {
            if (stat < 0 || stat >= stats || !double.IsFinite(part))
            {
                continue;
            }
            List<GainSource> stars = byStat[stat];
            int at = stars.FindIndex(source => source.Name == name);
            if (at >= 0)
            {
                stars[at] = stars[at] with { Ratio = stars[at].Ratio + part };
            }
            else
            {
                stars.Add(new GainSource(name, part));
            }
        }

        foreach (List<GainSource> stars in byStat)
        {
            // Dropping happens after summing, so parts that cancel out vanish.
            stars.RemoveAll(source => Math.Abs(source.Ratio) < Smallest);
            // Largest impact first, whatever its sign.
            stars.Sort((a, b) => Math.Abs(b.Ratio).CompareTo(Math.Abs(a.Ratio)));
        }
        return byStat;
    }
}
