/*
 * Pins the pure rules in VitalSigns.Core, each checked by one fact with hand-built inputs. The
 * rules covered are the low-stat alert watch with its re-arm margins, the page watch that decides
 * when to check or install the page script and what to log, the held-data and reply-slot
 * bookkeeping for page answers, and the coming-loss and gain-source sums. The rest are the effect
 * lines, the page data literal, the version gate for the other fitness bar, and the alert texts.
 * Several facts feed one object many steps in a row, so each assertion depends on the state the
 * earlier ones left behind.
 */
using VitalSigns.Core;
using Xunit;

namespace VitalSigns.Tests;

public class CoreRulesTests
{
    /// <summary>
    /// Builds a zeroed per-stat array with only the entry at `at` set to `first`, so `Four()` is
    /// all zeros and `Four(-2, at: 1)` touches the second stat alone.
    /// </summary>
    private static double[] Four(double first = 0, int at = 0)
    {
        var values = new double[BuffRule.Stats];
        values[at] = first;
        return values;
    }

    /// <summary>
    /// Only the id, the cold flag, the interval and the every, end and loss arrays vary. The name
    /// is always "R" plus the id, every other array is zero, the number after the loss array is 0,
    /// and both food arrays are zeroed at `BuffRule.FoodTypes` long.
    /// </summary>
    private static BuffRule Rule(int id, bool cold = false, double interval = 0, double[]? every = null,
        double[]? end = null, double[]? loss = null) =>
        new(id, "R" + id, false, cold, false, interval, every ?? Four(), Four(), end ?? Four(), Four(),
            Four(), loss ?? Four(), 0, new double[BuffRule.FoodTypes], new double[BuffRule.FoodTypes], [], []);

    /// <summary>
    /// Gives stats in the order Satiety, Morale, Stamina, Life, with Life always 100 of 100; only
    /// Stamina's maximum can be changed, to test a maximum of zero.
    /// </summary>
    private static List<StatLevel> Levels(double satiety, double morale = 100, double stamina = 100, double staminaMax = 100) =>
        [new(satiety, 100), new(morale, 100), new(stamina, staminaMax), new(100, 100)];

    /// <summary>
    /// Runs one Step and renders each alert as "Stat:Level:Value/Max", joined by commas, so ""
    /// means nothing fired on that step.
    /// </summary>
    private static string Alerts(AlertWatch watch, List<StatLevel>? levels, int fitness, AlertOptions? options = null, int fitnessMax = 100) =>
        string.Join(",", watch.Step(levels, new FitnessReading(fitness, fitnessMax), options ?? new AlertOptions())
            .Select(a => $"{a.Stat}:{a.Level}:{a.Value}/{a.Max}"));

    [Fact]
    public void AlertWatchFiresOncePerDropAndRearmsPastTheMargin()
    {
        var watch = new AlertWatch();
        Assert.Equal("", Alerts(watch, Levels(10), 10)); // the first sample only records
        Assert.Equal("", Alerts(watch, Levels(50), 50));
        // 30 of 150 is exactly 20 percent, which is low.
        Assert.Equal("Satiety:Low:30/150", Alerts(watch, [new(30, 150), new(100, 100)], 50));
        Assert.Equal("", Alerts(watch, Levels(25), 50)); // 25 is not past LowAt + 5
        Assert.Equal("", Alerts(watch, Levels(20), 50));
        // 25.1 of 100 is past the 20 percent line plus its 5-point margin, so Satiety re-arms and
        // the drop back to 20 fires again.
        Assert.Equal("", Alerts(watch, Levels(25.1), 50));
        Assert.Equal("Satiety:Low:20/100", Alerts(watch, Levels(20), 50));

        // Fitness: below 40 near weakened, below 30 weakened, re-armed 2 points past the line.
        Assert.Equal("Fitness:NearWeakened:39/100", Alerts(watch, Levels(90), 39));
        // 41 is above 40 but not 2 past it, so the watch stays near-weakened and the next 39 stays
        // quiet.
        Assert.Equal("", Alerts(watch, Levels(90), 41));
        Assert.Equal("", Alerts(watch, Levels(90), 39));
        // Crossing below 30 is a lower level than the one already reported, so it fires even
        // without re-arming.
        Assert.Equal("Fitness:Weakened:29/100", Alerts(watch, Levels(90), 29));
        // 42 clears both fitness lines by at least 2, which re-arms Fitness, so the drop to 20
        // fires Weakened again.
        Assert.Equal("", Alerts(watch, Levels(90), 42));
        Assert.Equal("Fitness:Weakened:20/100", Alerts(watch, Levels(90), 20));
        Assert.Equal("", Alerts(watch, Levels(90), 50, fitnessMax: 0)); // skipped, stays weakened
        Assert.Equal("", Alerts(watch, Levels(90), 20));

        // A switched-off stat records its drop, so switching it on later stays quiet.
        Assert.Equal("", Alerts(watch, Levels(90, morale: 5), 50, new AlertOptions(Morale: false)));
        Assert.Equal("", Alerts(watch, Levels(90, morale: 5), 50));
        // Fitness at 35 is recorded as near-weakened while switched off, so switching it back on
        // stays quiet.
        Assert.Equal("", Alerts(watch, Levels(90, morale: 90), 35, new AlertOptions(Fitness: false)));
        Assert.Equal("", Alerts(watch, Levels(90, morale: 90), 35));

        // No usable maximum: no reading, though -1 of 0 would be the lowest percentage.
        Assert.Equal("", Alerts(watch, Levels(90, morale: 90, stamina: -1, staminaMax: 0), 35));

        // A null reading resets, so the next sample only records.
        Assert.Empty(watch.Step(null, null, new AlertOptions()));
        Assert.Equal("", Alerts(watch, Levels(5), 20));
        Assert.Equal("", Alerts(watch, Levels(5), 20));
        // Morale falling from 100 to 10 is a new drop after the recording sample, so only Morale
        // fires; Satiety at 5 and Fitness at 20 were already recorded.
        Assert.Equal("Morale:Low:10/100", Alerts(watch, Levels(5, morale: 10), 20));
        // With LowAt raised to 50, Stamina at 45 of 100 becomes low, while the already-low Satiety
        // and Morale stay quiet.
        Assert.Equal("Stamina:Low:45/100", Alerts(watch, Levels(5, 10, 45), 20, new AlertOptions(LowAt: 50)));
    }

    [Fact]
    public void PageWatchChecksInstallsRetriesAndLogsEachAnswerOnce()
    {
        var watch = new PageWatch();
        PageTurn Quiet(string? line = null) => new(PageSend.Nothing, line);
        // A null answer asks what to send now; a string reports what the page answered to the last
        // send.
        Assert.Equal(new PageTurn(PageSend.Check, null), watch.Step(0, null));
        Assert.Equal(Quiet(), watch.Step(4.9, null));
        // Five seconds without an answer is logged once, and the next check goes out 2 seconds
        // later, at 7.
        Assert.Equal(Quiet("the web UI did not answer within 5s"), watch.Step(5, null));
        Assert.Equal(Quiet(), watch.Step(6.9, null));
        Assert.Equal(PageSend.Check, watch.Step(7, null).Send);
        Assert.Equal(Quiet("the page script is not in CoreUI1 (first visit, or the page reloaded); sending it"),
            watch.Step(7, "missing"));
        Assert.Equal(PageSend.Install, watch.Step(7, null).Send);
        // The failed install sets a retry time 30 seconds on, at 37; until then only checks go
        // out.
        Assert.Equal(Quiet("sending the page script failed, trying again every 30s: the page answered: error: x"),
            watch.Step(7, "error: x"));

        // Until the retry time only checks go out; the repeated "missing" is not logged again.
        Assert.Equal(PageSend.Check, watch.Step(9, null).Send);
        Assert.Equal(Quiet(), watch.Step(9, "missing"));
        // Any page answer but "missing" turns the wanted install off.
        Assert.Equal(PageSend.Check, watch.Step(11, null).Send);
        Assert.Equal(Quiet("no stat bars on the HUD right now"), watch.Step(11, "nobar"));
        // 37 is the retry time set by the failed install at 7, so a "missing" answer here leads to
        // an install again.
        Assert.Equal(PageSend.Check, watch.Step(37, null).Send);
        Assert.Equal(Quiet(), watch.Step(37, "missing"));
        Assert.Equal(PageSend.Install, watch.Step(37, null).Send);

        // An install that never got out is retried after the check interval, and is not counted.
        Assert.Equal("the game's web UI is not up yet", watch.NotSent(37));
        Assert.Equal(Quiet(), watch.Step(38.9, null));
        Assert.Equal(PageSend.Install, watch.Step(39, null).Send);
        // The install at 7 was number 1 and the one at 37 never got out, so this success is logged
        // as install 2.
        Assert.Equal(Quiet("page script sent to CoreUI1 (install 2): the stat bars show the readings"),
            watch.Step(39, "ok"));
        Assert.Equal(PageSend.Check, watch.Step(41, null).Send);
        Assert.Equal(Quiet(), watch.Step(41, "ok"));
        Assert.Equal(PageSend.Check, watch.Step(43, null).Send);
        Assert.Equal("could not run script in the web UI: boom", watch.RunFailed(43, "boom"));

        // Successful installs are logged up to the tenth.
        double now = 43;
        // Each round moves the clock 2 seconds so a new check is due, then answers "missing" and
        // "ok"; installs 3 to 10 are logged and install 11 gives no line.
        for (int install = 3; install <= 11; install++)
        {
            now += 2;
            Assert.Equal(PageSend.Check, watch.Step(now, null).Send);
            watch.Step(now, "missing");
            Assert.Equal(PageSend.Install, watch.Step(now, null).Send);
            string? line = watch.Step(now, "ok").LogLine;
            Assert.Equal(install <= 10 ? $"page script sent to CoreUI1 (install {install}): the stat bars show the readings" : null, line);
        }
    }

    [Fact]
    public void HeldDataHoldsOnlyWhatTheScriptTook()
    {
        var held = new HeldData();
        Assert.Equal("a", held.ToSend("a"));
        held.Answered("ok");
        Assert.True(held.Holds("a"));
        Assert.Null(held.ToSend("a"));
        Assert.False(held.Holds("a")); // awaiting again
        held.Answered("nobar");
        Assert.Equal("a", held.ToInstall("a"));
        // Starting again while the install is unanswered forgets what was held.
        Assert.Equal("a", held.ToSend("a"));
        // "noplayer" counts as the script having taken the data, like "ok", so the same data is
        // not sent again.
        held.Answered("noplayer");
        Assert.Null(held.ToSend("a"));
        // An error answer does not hold the data, so the next ToSend gives it back.
        held.Answered("error: boom");
        Assert.Equal("a", held.ToSend("a"));
        // A null answer also leaves nothing held.
        held.Answered(null);
        Assert.False(held.Holds("a"));
    }

    [Fact]
    public void ReplySlotDropsSupersededRepliesAndGivesEachOnce()
    {
        var slot = new ReplySlot();
        int first = slot.Open();
        slot.Offer(first, "early");
        int second = slot.Open();
        Assert.Null(slot.Take()); // Open forgets the earlier reply
        // A reply carrying the superseded ticket is dropped, even though it arrives after the
        // newer Open.
        slot.Offer(first, "late");
        Assert.Null(slot.Take());
        slot.Offer(second, "ok");
        Assert.Equal("ok", slot.Take());
        Assert.Null(slot.Take());
    }

    [Fact]
    public void ComingLossCountsWholeTicksBackFromTheEnd()
    {
        var rules = new Dictionary<int, BuffRule>
        {
            [1] = Rule(1, cold: true, interval: 10, every: Four(-1), end: Four(-3)),
            [2] = Rule(2, interval: 10, every: Four(-1), loss: Four(0.3)),
            [3] = Rule(3, end: Four(-0.00005)),
            [4] = Rule(4, end: Four(-2, at: 1), loss: Four(5)),
        };
        BuffTime[] running =
        [
            new(1, 25, 0, 0),
            new(2, 10, 0, 2),
            new(3, 5, 0),
            new(4, 30, 0, 1, true),
            new(4, 0, 0),
            new(9, 40, 0),
        ];
        // The arguments are the time now (0), the running buffs, the rules by id, 2 as the cold
        // factor the expected amounts multiply by, and 0.2 as the first stat's loss ratio. The
        // result holds one list per stat.
        var loss = ComingLoss.Of(0, running, rules, 2, [0.2]);

        // Buff 2's two layers add 0.6 to the loss ratio of 0.2 until it ends at 10, so buff 1's
        // ticks at 25 and 15 and its end run at 1 + 0.2 - 0.6 = 0.6: 2 ticks × 1 × cold 2 × 0.6 + 3 × 0.6.
        Assert.Equal(2, loss[0].Count);
        Assert.Equal((1, 25), (loss[0][0].BuffId, loss[0][0].LastAt));
        Assert.Equal(4.2, loss[0][0].Amount, 9);
        // Buff 2 still counts at its own end: one tick × 2 layers × 1.2, no cold factor.
        Assert.Equal((2, 10), (loss[0][1].BuffId, loss[0][1].LastAt));
        Assert.Equal(2.4, loss[0][1].Amount, 9);
        // Buff 3 is rounding noise; buff 4 is suppressed or over; buff 9 has no rule.
        Assert.All(loss.Skip(1), stat => Assert.Empty(stat));
    }

    [Fact]
    public void GainSourcesSumsDropsAndSortsBySize()
    {
        var sources = GainSources.Of(
        [
            (0, "a", 0.1), (0, "b", -0.3), (0, "a", 0.05), (0, "c", 0.004), (0, "d", 0.2), (0, "d", -0.2),
            (0, "e", double.NaN), (0, "f", double.PositiveInfinity), (-1, "x", 1), (2, "x", 1),
            (1, "s", 0.003), (1, "s", 0.003),
        ], 2);
        // The result has one list per stat, two here. Stat indexes -1 and 2 fall outside that
        // range, so their "x" entries are dropped.
        Assert.Equal(2, sources.Count);
        // a sums to 0.15 and sorts after b, because b's size of 0.3 is larger. c at 0.004 is
        // dropped, d cancels to 0, and NaN and infinity are dropped. Rounding to 9 places absorbs
        // the double error in 0.1 + 0.05.
        Assert.Equal([new GainSource("b", -0.3), new GainSource("a", 0.15)],
            sources[0].Select(s => s with { Ratio = Math.Round(s.Ratio, 9) }));
        // Each 0.003 alone would be as small as c's dropped 0.004, but their sum of 0.006 is kept,
        // so the cut applies to the sum.
        Assert.Equal([new GainSource("s", 0.006)], sources[1]);
    }

    [Fact]
    public void EffectLinesLeaveOutZerosAndScaleOnlyColdIntervals()
    {
        var food = new double[BuffRule.FoodTypes];
        food[10] = -0.1;
        var cold = Rule(1, cold: true, interval: 60, every: [-1, 0, 0.5, 0], end: Four(2, at: 3)) with
        {
            Speed = 0.5, SatietyFood = food, MoraleFood = food,
        };
        // With cold factor 2 the every values -1 and 0.5 become -2 and 1, and zero entries vanish.
        // The end value 2 is not scaled. Food index 10 is reported as 11.
        Assert.Equal(
        [
            new EffectLine(EffectKind.Every, 0, -2), new EffectLine(EffectKind.Every, 2, 1),
            new EffectLine(EffectKind.End, 3, 2), new EffectLine(EffectKind.Speed, 0, 0.5),
            new EffectLine(EffectKind.SatietyFood, 11, -0.1), new EffectLine(EffectKind.MoraleFood, 11, -0.1),
        ], EffectLines.Of(cold, 2));
        // The same -1 every value without the cold flag stays -1.
        Assert.Equal([new EffectLine(EffectKind.Every, 0, -1)],
            EffectLines.Of(Rule(2, interval: 60, every: Four(-1)), 2));
        // With an interval of 0 the every values give no line at all.
        Assert.Empty(EffectLines.Of(Rule(3, every: Four(-1)), 2));
    }

    [Fact]
    public void PageDataWritesTheLiteralThePageReads()
    {
        var names = new GameNames("Well \"Fed\"", "Heavy");
        Assert.Equal(PageData.NoPlayer, PageData.Of(null, names, false));

        var vitals = new Vitals([new StatRatios(0.123456, -0.5, -0.00001, 1)], [new BuffTime(5, 100, 50, 0, true)],
            7, null, null, Fitness: new FitnessReading(35, 100));
        string text = PageData.Of(vitals, names, true,
            new Options(Stripes: false, Cures: false, BarSize: 200, BuffSize: 10, TooltipSize: 80), true);
        // The output is a script literal with unquoted keys rather than JSON. Ratios are rounded
        // to four places, so 0.123456 becomes 0.1235 and -0.00001 becomes 0, and quotes inside
        // names are escaped.
        Assert.Equal("{zh:true,stats:[[0.1235,-0.5,0,1]],buffs:[[5,100,50,1,1]],weight:null,wellFed:null,"
            + "names:{wellFed:\"Well \\\"Fed\\\"\",overweight:\"Heavy\"},opt:[1,0,1,1,0],"
            + "zoom:1.5,buffZoom:0.5,tipZoom:0.8,fit:[35,100,1]}", text);

        vitals = vitals with { Weight = new CarryWeight(10, 20, 30), WellFed = new WellFedLine(1, 2, 3) };
        text = PageData.Of(vitals, names, false, new Options(Fitness: false));
        Assert.Contains("{zh:false,", text);
        Assert.Contains(",weight:[10,20,30],wellFed:[1,2,3],", text);
        // With default sizes all three zoom values are 0.8, and switching Fitness off makes fit
        // null.
        Assert.Contains(",zoom:0.8,buffZoom:0.8,tipZoom:0.8,fit:null}", text);
        // Without the final true argument, fit has no third element.
        Assert.Contains(",fit:[35,100]}", PageData.Of(vitals, names, false));

        var sf = new double[BuffRule.FoodTypes];
        sf[0] = 8;
        var mf = new double[BuffRule.FoodTypes];
        mf[0] = 9;
        var rule = new BuffRule(7, "Chill", true, false, true, 1800, Four(1), Four(2, at: 1), Four(3, at: 2),
            Four(4, at: 3), Four(5), Four(6), 7, sf, mf, [3], [4, 5]);
        var details = new Details([100, 50.5], [[new LossLine(7, 1.236, 50)], []], [rule], 2,
            [new ItemCount(9, "Apple", "a.png", 2)], "Fire", ["Meat", "Fish"], [new FoodMod(0, 1, 0.25)]);
        text = PageData.Of(vitals with { Details = details }, names, false);
        // Coming-loss amounts are rounded to two places, 1.236 to 1.24. Food entries are reported
        // from index 1, so sf[0] shows as ["f",1,8].
        Assert.Contains(",fit:[35,100],max:[100,50.5],coming:[[[7,1.24,50]],[]],"
            + "info:{7:[\"Chill\",1,0.5,[[\"e\",0,1],[\"s\",1,2],[\"n\",2,3],[\"m\",3,4],[\"g\",0,5],[\"l\",0,6],"
            + "[\"v\",0,7],[\"f\",1,8],[\"o\",1,9]],[3],[4,5],1]},items:{9:[\"Apple\",\"a.png\",2]},"
            + "by:\"Fire\",foods:[\"Meat\",\"Fish\"],food:[[0,1,0.25]]}", text);
        text = PageData.Of(vitals with { Details = details with { Sources = [[new GainSource("Sun", 0.123456)], []] } },
            names, false);
        Assert.EndsWith(",food:[[0,1,0.25]],src:[[[\"Sun\",0.1235]],[]]}", text);
    }

    [Fact]
    public void OtherFitnessBarDrawsOnlyBefore012()
    {
        Assert.False(OtherFitnessBar.Draws(null));
        // Build metadata after "+" is ignored. A pre-release of 1.2.0 is still past 0.1.2, and a
        // string that is not a version gives false, as null does.
        Assert.True(OtherFitnessBar.Draws("0.1.1"));
        Assert.False(OtherFitnessBar.Draws("0.1.2"));
        Assert.True(OtherFitnessBar.Draws("0.1.1+build.7"));
        Assert.False(OtherFitnessBar.Draws("1.2.0-beta.1"));
        Assert.False(OtherFitnessBar.Draws("latest"));
    }

    [Fact]
    public void AlertTextNamesTheStatInEitherLanguage()
    {
        Assert.Equal(new AlertNotice("Stamina is low", "Stamina is down to 10/120.", false, "vitalsigns.alert.Stamina"),
            AlertText.Of(new Alert(AlertStat.Stamina, AlertLevel.Low, 10, 120), false));
        Assert.Equal(new AlertNotice("「生命」偏低", "「生命」只剩 5/100。", false, "vitalsigns.alert.Life"),
            AlertText.Of(new Alert(AlertStat.Life, AlertLevel.Low, 5, 100), true));
        // Among these four cases, only the Weakened notice sets the third field. The last field
        // depends only on the stat, so both fitness levels and both languages share it.
        Assert.Equal(new AlertNotice("Fitness below 30", "Fitness 25/100: you are Weakened.", true, "vitalsigns.alert.Fitness"),
            AlertText.Of(new Alert(AlertStat.Fitness, AlertLevel.Weakened, 25, 100), false));
        Assert.Equal(new AlertNotice("健康接近「亚健康」", "健康 35/100，低于30会陷入「亚健康」。", false, "vitalsigns.alert.Fitness"),
            AlertText.Of(new Alert(AlertStat.Fitness, AlertLevel.NearWeakened, 35, 100), true));
    }
}
