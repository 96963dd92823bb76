/*
 * Checks the timer rules directly, without a game or web view: clamping, multiplier resolution,
 * the override file, capped scaling, the tab's JSON in both directions, message parsing, name
 * picking and JS escaping. Each test builds plain inputs and compares exact values, problem and
 * note texts, or JSON fragments.
 */
using VitalSigns.Timers.Core;
using Xunit;

namespace VitalSigns.Tests;

public class TimerRulesTests
{
    /// <summary>
    /// Returns an array of CategoryCount slots, all null except slot at when at is not negative.
    /// The default -1 leaves every slot null.
    /// </summary>
    private static double?[] Categories(int at = -1, double value = 0)
    {
        var categories = new double?[MultiplierPlan.CategoryCount];
        if (at >= 0)
        {
            categories[at] = value;
        }
        return categories;
    }

    /// <summary>
    /// Fails the test unless ReadSave refused the JSON, and returns the refusal's Problem text.
    /// </summary>
    private static string Refusal(string json) => Assert.IsType<SaveRequest.Refused>(TabPage.ReadSave(json)).Problem;

    [Fact]
    public void LimitsHoldGlobalsAndOverridesInRange()
    {
        // NaN falls back to 1, and values outside 0.1 to 100 move to the nearer bound. The out
        // flag is true only when the input was altered.
        Assert.Equal(1, Limits.Global(double.NaN, out bool changed));
        Assert.True(changed);
        Assert.Equal(100, Limits.Global(150, out changed));
        Assert.True(changed);
        Assert.Equal(0.1, Limits.Global(0.05, out changed));
        Assert.True(changed);
        Assert.Equal(2, Limits.Global(2, out changed));
        Assert.False(changed);

        // For overrides, 0 becomes null without a flag, while negatives and NaN also become null
        // but are flagged. Other values clamp to 0.1 to 100.
        Assert.Null(Limits.Override(0, out changed));
        Assert.False(changed); // zero means no entry
        Assert.Null(Limits.Override(-1, out changed));
        Assert.True(changed);
        Assert.Null(Limits.Override(double.NaN, out changed));
        Assert.True(changed);
        Assert.Equal(0.1, Limits.Override(0.001, out changed));
        Assert.True(changed);
        Assert.Equal(100, Limits.Override(1000, out changed));
        Assert.True(changed);
        Assert.Equal(5, Limits.Override(5, out changed));
        Assert.False(changed);
    }

    [Fact]
    public void MultiplierPlanPrefersOwnThenCategoryThenGlobal()
    {
        // Global good 500 clamps to 100. Category 1 is 3, buff 10 has its own 4, and buff 11's
        // zero entry is dropped.
        var plan = new MultiplierPlan(500, 0.5, Categories(1, 3), new Dictionary<int, double> { [10] = 4, [11] = 0 });
        Assert.Equal(100, plan.Good);
        Assert.Equal(new Resolved(4, Source.Buff), plan.For(new BuffKind(10, true, 1)));
        // A zero entry is dropped, so it does not hide its category.
        Assert.Equal(new Resolved(3, Source.Category), plan.For(new BuffKind(11, false, 1)));
        // Buff 12 has no entry. In category 0 it takes good's 100, while 7 and -1 lie outside the
        // seven slots and take bad's 0.5.
        Assert.Equal(new Resolved(100, Source.Global), plan.For(new BuffKind(12, true, 0)));
        Assert.Equal(new Resolved(0.5, Source.Global), plan.For(new BuffKind(12, false, 7)));
        Assert.Equal(new Resolved(0.5, Source.Global), plan.For(new BuffKind(12, false, -1)));
        // WithBuffs swaps the buff map. With an empty map, buff 10 falls back to its category's 3.
        Assert.Equal(3, plan.WithBuffs(new Dictionary<int, double>()).For(new BuffKind(10, true, 1)).Value);

        // Categories or buffs set exactly to 1 count as no change. Any global, category or buff
        // other than 1 does count.
        Assert.False(MultiplierPlan.Unchanged.ChangesAnything);
        Assert.True(new MultiplierPlan(1, 2, Categories(), new Dictionary<int, double>()).ChangesAnything);
        Assert.True(new MultiplierPlan(1, 1, Categories(6, 1.5), new Dictionary<int, double>()).ChangesAnything);
        Assert.True(new MultiplierPlan(1, 1, Categories(), new Dictionary<int, double> { [3] = 2 }).ChangesAnything);
        Assert.False(new MultiplierPlan(1, 1, Categories(0, 1), new Dictionary<int, double> { [3] = 1 }).ChangesAnything);
    }

    [Fact]
    public void OverrideFileReadsWhatItCanAndReportsTheRest()
    {
        // Text holding only whitespace reads as an empty file with no problems.
        var blank = OverrideFile.Read("  \n");
        Assert.Empty(blank.Buffs);
        Assert.Empty(blank.Problems);

        // Unparseable text, a non-object root and a non-object "buffs" each give one problem and
        // no buffs.
        var broken = OverrideFile.Read("{buffs");
        Assert.Empty(broken.Buffs);
        Assert.StartsWith("the file is not valid JSON, so no buff has its own multiplier: ", Assert.Single(broken.Problems));
        Assert.Equal("the file has no \"buffs\" object, so no buff has its own multiplier",
            Assert.Single(OverrideFile.Read("[1]").Problems));
        Assert.Equal("\"buffs\" is not an object of buff ID to multiplier",
            Assert.Single(OverrideFile.Read("{\"buffs\": 3}").Problems));

        // The comment and trailing comma are accepted, and the duplicate key 7 keeps its last
        // value 3. Buff 8's zero is dropped silently, while 6's 500 clamps to 100 with a note.
        var read = OverrideFile.Read(
            "{\"buffs\": {\"buff_1\": 2, \"0\": 2, \"5\": \"2\", \"6\": 500, \"7\": 2, \"7\": 3, \"8\": 0, \"9\": -1, // note\n}}");
        Assert.Equal(new Dictionary<int, double> { [6] = 100, [7] = 3 }, read.Buffs);
        Assert.Equal(
        [
            "\"buff_1\" is not a buff ID, skipped",
            "\"0\" is not a buff ID, skipped",
            "buff 5: the multiplier is not a number, skipped",
            "buff 6: 500 is outside 0.1 to 100, used 100",
            "buff 9: -1 is not a multiplier, skipped",
        ], read.Problems);

        // Write orders IDs ascending and rounds to four decimals, so 1.23456 becomes 1.2346. Line
        // endings are normalised before comparing.
        Assert.Equal("{\n  \"buffs\": {\n    \"1\": 2,\n    \"12\": 1.2346\n  }\n}\n",
            OverrideFile.Write(new Dictionary<int, double> { [12] = 1.23456, [1] = 2 }).ReplaceLineEndings("\n"));
    }

    [Fact]
    public void ScalingScalesTheGrossFactorWithinTheCaps()
    {
        // The gross factor is (1 + ratio) × multiplier, and the ratio returned is that factor
        // minus 1. For example, (1 + 0.5) × 2 − 1 = 2, while a negative factor or NaN comes back
        // as given.
        Assert.Equal(2f, Scaling.Ratio(0.5f, 2, 0));
        // 2e7 seconds × 3 passes 4.32e7, so the factor is held to 4.32e7 / 2e7 = 2.16.
        Assert.Equal(1.16f, Scaling.Ratio(0.5f, 2, 2e7f), 4);
        Assert.Equal(0.5f, Scaling.Ratio(0.5f, 1, 0));
        Assert.Equal(-1.5f, Scaling.Ratio(-1.5f, 2, 0));
        Assert.True(float.IsNaN(Scaling.Ratio(float.NaN, 2, 0)));

        // Bonus and Passed multiply, but a result beyond ±4.32e7 is held there. So −3e7 × 2 gives
        // −4.32e7, and a negative Passed is left as it is.
        Assert.Equal(20f, Scaling.Bonus(10, 2));
        Assert.Equal(-4.32e7f, Scaling.Bonus(-3e7f, 2));
        Assert.Equal(30f, Scaling.Passed(10, 3));
        Assert.Equal(4.32e7f, Scaling.Passed(3e7f, 2));
        Assert.Equal(-5f, Scaling.Passed(-5, 3));

        // Remaining scales by the new over the old multiplier, so 100 × 1 / 2 = 50, and 1e8 × 2 is
        // held at 8.64e7. Null means nothing to change: equal multipliers, nothing left, NaN, or a
        // zero multiplier.
        Assert.Equal(50, Scaling.Remaining(100, 2, 1));
        Assert.Equal(8.64e7, Scaling.Remaining(1e8, 1, 2));
        Assert.Null(Scaling.Remaining(100, 2, 2));
        Assert.Null(Scaling.Remaining(0, 2, 1));
        Assert.Null(Scaling.Remaining(double.NaN, 2, 1));
        Assert.Null(Scaling.Remaining(100, 0, 1));
        Assert.Null(Scaling.Remaining(100, 2, 0));
    }

    [Fact]
    public void TabPageSendsDataAndReadsSaves()
    {
        // Global good 2, bad 1, category 1 at 3, and buff 5 with its own 4.
        var plan = new MultiplierPlan(2, 1, Categories(1, 3), new Dictionary<int, double> { [5] = 4 });
        BuffEntry[] buffs =
        [
            new(5, true, 1, 60, "A<b", "甲", "d\u2028", "e"),
            new(6, false, 1, 30, "B", "乙", "", ""),
            new(7, true, 0, 90, "C", "丙", "", ""),
        ];
        // The output may contain no raw "<" or U+2028, so it can be placed inside a page script.
        string json = TabPage.DataJson(plan, buffs, 60, ["x<y"]);
        Assert.DoesNotContain("<", json);
        Assert.DoesNotContain("\u2028", json);
        // Null category slots are sent as 0, and min and max pass the limits on to the tab.
        Assert.StartsWith("{\"good\":2,\"bad\":1,\"categories\":[0,3,0,0,0,0,0],\"min\":0.1,\"max\":100,\"timeScale\":60,", json);
        Assert.Contains("{\"id\":5,\"good\":true,\"cat\":1,\"seconds\":60,\"own\":4,\"mult\":4,\"from\":\"buff\",\"nameEn\":\"A\\u003", json);
        // Buff 6 is bad with no own value, so category 1's 3 applies. Buff 7 is in category 0,
        // which is empty, so the global good 2 applies.
        Assert.Contains("{\"id\":6,\"good\":false,\"cat\":1,\"seconds\":30,\"own\":0,\"mult\":3,\"from\":\"category\",", json);
        Assert.Contains("{\"id\":7,\"good\":true,\"cat\":0,\"seconds\":90,\"own\":0,\"mult\":2,\"from\":\"global\",", json);
        // The case is ignored because only the escape's hex digits are in question.
        Assert.EndsWith(",\"problems\":[\"x\\u003cy\"]}", json, StringComparison.OrdinalIgnoreCase);

        // The guard on window.__slvtimers makes the call do nothing until the tab's script has
        // defined it.
        Assert.Equal("window.__slvtimers&&window.__slvtimers.data(" + json + ")", TabPage.DataCall(plan, buffs, 60, ["x<y"]));
        Assert.Equal("window.__slvtimers&&window.__slvtimers.saved(false,\"a\\\"b\")", TabPage.SavedCall(false, "a\"b"));

        Assert.Equal("the tab sent something that is not a save", Refusal("[1]"));
        Assert.Equal("the global multipliers are missing", Refusal("{\"good\":1}"));
        // A string "1" is not a number, so bad counts as missing.
        Assert.Equal("the global multipliers are missing", Refusal("{\"good\":1,\"bad\":\"1\"}"));
        Assert.Equal("the tab must send 7 category multipliers", Refusal("{\"good\":1,\"bad\":1,\"categories\":[1,1]}"));
        Assert.Equal("the tab must send 7 category multipliers", Refusal("{\"good\":1,\"bad\":1,\"categories\":[1,1,1,1,1,1,\"1\"]}"));
        Assert.StartsWith("the tab sent broken JSON: ", Refusal("{\"good\":"));

        // Good 0 rises to 0.1, category 0 becomes null silently, −1 becomes null with a note, 0.01
        // and 200 clamp, "x" is skipped, and "extra" is ignored. Notes list categories, then
        // buffs, then globals.
        var saved = Assert.IsType<SaveRequest.Accepted>(TabPage.ReadSave(
            "{\"good\":0,\"bad\":2,\"categories\":[0,-1,0.01,1,1,1,200],\"buffs\":{\"5\":2,\"x\":1},\"extra\":true}"));
        Assert.Equal((0.1, 2.0), (saved.Good, saved.Bad));
        Assert.Equal(new double?[] { null, null, 0.1, 1, 1, 1, 100 }, saved.Categories);
        Assert.Equal(new Dictionary<int, double> { [5] = 2 }, saved.Buffs);
        Assert.Equal(
        [
            "category 1: -1 was changed to use global",
            "category 2: 0.01 was changed to 0.1",
            "category 6: 200 was changed to 100",
            "\"x\" is not a buff ID, skipped",
            "Global Good: 0 was changed to 0.1",
        ], saved.Notes);

        // A save with all seven categories at 0 and no "buffs" object is accepted with no buffs
        // and no notes.
        var plain = Assert.IsType<SaveRequest.Accepted>(TabPage.ReadSave("{\"good\":1,\"bad\":1,\"categories\":[0,0,0,0,0,0,0]}"));
        Assert.Empty(plain.Buffs);
        Assert.Empty(plain.Notes);
    }

    [Fact]
    public void PageCommandParsesOnlyOurVerbs()
    {
        // Only exact verbs after the prefix count. "save|" keeps everything after the first
        // separator, even further '|'. Anything else, including other prefixes, becomes Unknown
        // carrying the whole message.
        const string prefix = PageCommand.Prefix;
        Assert.IsType<PageCommand.Load>(PageCommand.Parse(prefix + "load"));
        Assert.IsType<PageCommand.NoScript>(PageCommand.Parse(prefix + "noscript"));
        Assert.Equal("{\"a\":\"|\"}", Assert.IsType<PageCommand.Save>(PageCommand.Parse(prefix + "save|{\"a\":\"|\"}")).Json);
        Assert.Equal("", Assert.IsType<PageCommand.Save>(PageCommand.Parse(prefix + "save|")).Json);
        Assert.Equal(prefix + "loads", Assert.IsType<PageCommand.Unknown>(PageCommand.Parse(prefix + "loads")).Message);
        Assert.Equal("slmod|other|load", Assert.IsType<PageCommand.Unknown>(PageCommand.Parse("slmod|other|load")).Message);
        Assert.False(PageCommand.IsOurs(null));
    }

    [Fact]
    public void BuffTextPickPrefersKnownNames()
    {
        // Both known names win when present; otherwise the current and local names are used. With
        // the first argument true, the first slot is empty, and all nulls give two empty strings.
        Assert.Equal(("En", "Zh"), BuffText.Pick(false, "Now", "En", "Zh", "Local"));
        Assert.Equal(("Now", "Local"), BuffText.Pick(false, "Now", null, null, "Local"));
        Assert.Equal(("", "Now"), BuffText.Pick(true, "Now", null, null, "Local"));
        Assert.Equal(("", ""), BuffText.Pick(true, null, null, null, null));
    }

    [Fact]
    public void JsTextLiteralEscapesWhatCouldEndTheString()
    {
        Assert.Equal("\"a\\\"b\\\\c\\u000a\\u001f\\u003c/script>\\u2028\\u2029\u00e9\"", JsText.Literal("a\"b\\c\n\u001f</script>\u2028\u2029\u00e9"));
        Assert.Equal("\"\"", JsText.Literal(null));
    }
}
