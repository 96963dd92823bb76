/*
 * For every stat, totals how much each running buff will still drain before it ends, from its
 * remaining interval ticks plus its end effect. Only buffs that are neither suppressed nor past
 * their end, and that have a rule, count. Each tick's loss is weighted by the stat's loss ratio as
 * it will stand at that time, so buffs that end earlier stop raising the later ticks.
 */
namespace VitalSigns.Core;

// What each stat is still set to lose from the buffs now running.
public static class ComingLoss
{
    public static IReadOnlyList<IReadOnlyList<LossLine>> Of(
        int now, IReadOnlyList<BuffTime> running,
        IReadOnlyDictionary<int, BuffRule> rules, double coldFactor,
        IReadOnlyList<double> lossRatioNow)
    {
        var active = new List<(BuffTime state, BuffRule rule)>();
        foreach (BuffTime state in running)
        {
            if (state.IsSuppressed || state.EndsAt <= now)
            {
                continue;
            }
            if (rules.TryGetValue(state.ConfigId, out BuffRule rule))
            {
                active.Add((state, rule));
            }
        }

        var byStat = new IReadOnlyList<LossLine>[BuffRule.Stats];
        for (int stat = 0; stat < BuffRule.Stats; stat++)
        {
            var lines = new List<LossLine>();
            // A stat past the end of lossRatioNow is taken as ratio 0 rather than read out of
            // range.
            double ratioNow = stat < lossRatioNow.Count ? lossRatioNow[stat] : 0;

            // The loss ratio at `when` no longer counts the buffs that have ended by then.
            double Scale(double when)
            {
                double ratioThen = ratioNow;
                foreach ((BuffTime state, BuffRule rule) in active)
                {
                    // Strictly before: a buff still counts at a tick that falls exactly on its own
                    // end.
                    if (state.EndsAt < when)
                    {
                        ratioThen -= rule.Loss[stat] * Math.Max(1, state.Layers);
                    }
                }
                // Floored at zero, so a ratio below -1 cannot turn a loss into a gain.
                return Math.Max(0, 1 + ratioThen);
            }

            foreach ((BuffTime state, BuffRule rule) in active)
            {
                int layers = Math.Max(1, state.Layers);
                double amount = 0;
                if (rule.Interval > 0 && rule.Every[stat] < 0)
                {
                    double perTick = -rule.Every[stat] * layers
                        * (rule.IsCold ? coldFactor : 1);
                    // Ticks are counted back from the end: with 250 left and an Interval of 100
                    // this gives two ticks, at EndsAt and at EndsAt - 100.
                    int ticksLeft = (int)Math.Floor((state.EndsAt - now) / rule.Interval);
                    for (int i = 0; i < ticksLeft; i++)
                    {
                        amount += perTick * Scale(state.EndsAt - i * rule.Interval);
                    }
                }
                if (rule.AtEnd[stat] < 0)
                {
                    amount += -rule.AtEnd[stat] * layers * Scale(state.EndsAt);
                }
                if (amount > 0.0001)
                {
                    lines.Add(new LossLine(rule.Id, amount, state.EndsAt));
                }
            }
            byStat[stat] = lines;
        }
        return byStat;
    }
}
