/*
 * Writes everything the page script draws into one JavaScript object literal, which PageCalls
 * splices into the call as code, so keys are bare names and null stands for a part with no
 * reading. Every array is positional: the page reads each value by its place, so an order change
 * here must be mirrored there. Numbers go out in invariant culture, non-finite ratios and amounts
 * go out as 0, and text goes through PageCalls.Quote.
 */
using System.Globalization;

namespace VitalSigns.Core;

// The page's data, as an object literal. Ratios travel as ratios, rounded to four places.
public static class PageData
{
    // The letter the page reads a kind's line by, in EffectKind's order.
    private const string Kinds = "esnmglvfo";

    /// <summary>
    /// The same literal stands both for the whole data when there is no player and for a weight,
    /// wellFed or fit part that has no reading.
    /// </summary>
    public const string NoPlayer = "null";

    public static string Of(Vitals? vitals, GameNames names, bool isChinese,
        Options? options = null, bool hasOtherFitnessBar = false)
    {
        if (vitals is null)
        {
            return NoPlayer;
        }
        // A caller that passes no options gets a fresh Options, whatever its defaults are.
        options ??= new Options();

        var data = new System.Text.StringBuilder(1024);
        data.Append("{zh:").Append(isChinese ? "true" : "false");
        data.Append(",stats:[");
        // Each stat is [gain, loss, naturalGain, naturalLoss]; for example, a gain of 0.123456
        // goes out as 0.1235.
        AppendList(data, vitals.Stats, (text, stat) => text
            .Append('[').Append(Ratio(stat.Gain)).Append(',')
                .Append(Ratio(stat.Loss)).Append(',')
                .Append(Ratio(stat.NaturalGain)).Append(',')
                .Append(Ratio(stat.NaturalLoss)).Append(']'));
        data.Append("],buffs:[");
        // Each buff is [configId, endsAt, duration, layers, suppressed]; layers below 1 go out as
        // 1, matching how ComingLoss counts them.
        AppendList(data, vitals.Buffs, (text, buff) => text
            .Append('[').Append(Whole(buff.ConfigId)).Append(',')
                .Append(Whole(buff.EndsAt)).Append(',')
                .Append(Whole(buff.Duration)).Append(',')
                .Append(Whole(Math.Max(1, buff.Layers))).Append(',')
                .Append(buff.IsSuppressed ? '1' : '0').Append(']'));
        data.Append("],weight:")
            .Append(vitals.Weight is { } weight
                ? $"[{Whole(weight.Carried)},{Whole(weight.Max)},{Whole(weight.Overweight)}]"
                : NoPlayer);
        data.Append(",wellFed:")
            .Append(vitals.WellFed is { } wellFed
                ? $"[{Whole(wellFed.From)},{Whole(wellFed.Until)},{Whole(wellFed.Max)}]"
                : NoPlayer);
        data.Append(",names:{wellFed:").Append(PageCalls.Quote(names.WellFed))
            .Append(",overweight:").Append(PageCalls.Quote(names.Overweight)).Append('}');
        // Five option flags in fixed order: weight, stripes, tooltips, gameText, cures.
        data.Append(",opt:[")
            .Append(Flag(options.Weight)).Append(',')
            .Append(Flag(options.Stripes)).Append(',')
            .Append(Flag(options.Tooltips)).Append(',')
            .Append(Flag(options.GameText)).Append(',')
            .Append(Flag(options.Cures)).Append(']');
        data.Append(",zoom:").Append(Ratio(BarSize.Zoom(options.BarSize)))
            .Append(",buffZoom:").Append(Ratio(BarSize.Zoom(options.BuffSize)))
            .Append(",tipZoom:").Append(Ratio(BarSize.Zoom(options.TooltipSize)));
        // The extra 1 says another mod draws a fitness bar.
        data.Append(",fit:")
            .Append(options.Fitness && vitals.Fitness is { } fitness
                ? $"[{Whole(fitness.Value)},{Whole(fitness.Max)}"
                    + (hasOtherFitnessBar ? ",1" : "") + "]"
                : NoPlayer);

        // Without details, none of the keys from max to src appear at all, rather than appearing
        // as empty lists.
        if (vitals.Details is { } details)
        {
            AppendDetails(data, details);
        }
        return data.Append('}').ToString();
    }

    private static void AppendDetails(System.Text.StringBuilder data, Details details)
    {
        data.Append(",max:[");
        AppendList(data, details.Max, (text, max) => text.Append(Ratio(max)));
        data.Append("],coming:[");
        AppendList(data, details.Coming, (text, stat) =>
        {
            text.Append('[');
            AppendList(text, stat, (line, loss) => line
                .Append('[').Append(Whole(loss.BuffId)).Append(',')
                    .Append(Amount(loss.Amount)).Append(',')
                    .Append(Whole(loss.LastAt)).Append(']'));
            text.Append(']');
        });
        data.Append("],info:{");
        AppendList(data, details.Rules, (text, rule) =>
        {
            // Info is keyed by rule id, each value being [name, good, interval / 3600, effects,
            // cures, suppressors, suppressible]; an interval of 1800 goes out as 0.5.
            text.Append(Whole(rule.Id)).Append(":[")
                .Append(PageCalls.Quote(rule.Name)).Append(',')
                .Append(Flag(rule.IsGood)).Append(',')
                .Append(Ratio(rule.Interval / 3600))
                .Append(",[");
            // An effect is [letter, index, value], the letter found by the kind's position in
            // Kinds: Loss is member 5, so it goes out as 'l'.
            AppendList(text, EffectLines.Of(rule, details.ColdFactor), (line, fx) => line
                .Append("[\"").Append(Kinds[(int)fx.Kind]).Append("\",")
                    .Append(Whole(fx.Index)).Append(',')
                    .Append(Ratio(fx.Value)).Append(']'));
            text.Append("],[");
            AppendList(text, rule.Cures, (line, id) => line.Append(Whole(id)));
            text.Append("],[");
            AppendList(text, rule.Suppressors, (line, id) => line.Append(Whole(id)));
            text.Append("],").Append(Flag(rule.IsSuppressible)).Append(']');
        });
        data.Append("},items:{");
        // Items are keyed by id, each value being [name, icon, count].
        AppendList(data, details.Items, (text, item) => text
            .Append(Whole(item.Id)).Append(":[")
                .Append(PageCalls.Quote(item.Name)).Append(',')
                .Append(PageCalls.Quote(item.Icon)).Append(',')
                .Append(Whole(item.Count)).Append(']'));
        data.Append("},by:").Append(PageCalls.Quote(details.SuppressedBy))
            .Append(",foods:[");
        AppendList(data, details.Foods, (text, name) => text.Append(PageCalls.Quote(name)));
        data.Append("],food:[");
        // Each food modifier is [stat, food, ratio].
        AppendList(data, details.FoodMods, (text, mod) => text
            .Append('[').Append(Whole(mod.Stat)).Append(',')
                .Append(Whole(mod.Food)).Append(',')
                .Append(Ratio(mod.Ratio)).Append(']'));
        data.Append(']');
        // A null Sources leaves out the src key entirely, whereas an empty list would send src:[].
        if (details.Sources is null)
        {
            return;
        }
        data.Append(",src:[");
        AppendList(data, details.Sources, (text, stat) =>
        {
            text.Append('[');
            AppendList(text, stat, (line, source) => line
                .Append('[').Append(PageCalls.Quote(source.Name)).Append(',')
                    .Append(Ratio(source.Ratio)).Append(']'));
            text.Append(']');
        });
        data.Append(']');
    }

    private static char Flag(bool value) => value ? '1' : '0';

    /// <summary>
    /// Amounts keep two places, so 3.14159 goes out as 3.14; NaN or infinity goes out as 0.
    /// </summary>
    private static string Amount(double amount) =>
        double.IsFinite(amount) ? Rounded(amount, 2) : "0";

    /// <summary>
    /// Commas go only between items, so an empty list writes nothing and its brackets close as [].
    /// </summary>
    private static void AppendList<T>(System.Text.StringBuilder data, IReadOnlyList<T> items,
        Action<System.Text.StringBuilder, T> append)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (i > 0)
            {
                data.Append(',');
            }
            append(data, items[i]);
        }
    }

    /// <summary>
    /// Invariant culture keeps the decimal point a dot, since a comma would split the value into
    /// two array items. The 0.#### format drops trailing zeros, so 0.5 stays 0.5 and 2.0 becomes 2.
    /// </summary>
    private static string Ratio(double ratio) => double.IsFinite(ratio) ? Rounded(ratio, 4) : "0";

    // Adding zero turns a negative zero left by rounding into zero.
    private static string Rounded(double value, int digits) =>
        (Math.Round(value, digits) + 0).ToString("0." + new string('#', digits),
            CultureInfo.InvariantCulture);

    /// <summary>
    /// Invariant culture keeps whole numbers independent of the player's locale.
    /// </summary>
    private static string Whole(int value) => value.ToString(CultureInfo.InvariantCulture);
}
