/*
 * Groups (stat, name, part) entries into one list of sources per stat, adding up parts that share
 * a name within the same stat. Entries with an out-of-range stat or a non-finite part are skipped.
 */
namespace VitalSigns.Core;

public static class GainSources
{
    // Sources under 0.5% are dropped.
    private const double Smallest = 0.005;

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
            List<GainSource> sources = byStat[stat];
            int at = sources.FindIndex(source => source.Name == name);
            if (at >= 0)
            {
                sources[at] = sources[at] with { Ratio = sources[at].Ratio + part };
            }
            else
            {
                sources.Add(new GainSource(name, part));
            }
        }

        foreach (List<GainSource> sources in byStat)
        {
            // Applied to the summed ratios, so opposite parts can cancel: 0.01 and -0.008 leave
            // 0.002, which is dropped.
            sources.RemoveAll(source => Math.Abs(source.Ratio) < Smallest);
            // Largest impact first, whatever its sign.
            sources.Sort((a, b) => Math.Abs(b.Ratio).CompareTo(Math.Abs(a.Ratio)));
        }
        return byStat;
    }
}
