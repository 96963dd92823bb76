/*
 * Runs the plug-in end to end through the shared PluginFixture. Each test ticks the world in
 * quarter-second frames with Run, then checks the log, the config file, the timers file or the web
 * view. Tests share one plug-in and world and never run side by side, so stat values or
 * multipliers left changed would carry into later tests. Tests that change them put them back at
 * their end.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace VitalSigns.Tests;

// One test a job of the plug-in, through Plugin.Load and the stand-ins as the example joins them.
[Collection(PluginCollection.Name)]
public sealed class JobTests(PluginFixture game)
{
    [Fact]
    public void StartBindsEverySettingAndWritesTheHeader()
    {
        // Lines ending in "= " only check that the key was bound, whatever its default. Lines with
        // a value also pin that default.
        string cfg = game.ConfigText;
        foreach (string line in new[]
        {
            "[VitalSigns]", "Enabled = ", "[Display]", "WeightReadout = ", "TimeStripes = ", "ExtendedTooltips = ",
            "StatTooltipGameText = ", "CuresInTooltips = ", "FitnessBar = ", "BarSize = 80", "BuffSize = 80", "BarTooltipSize = 80",
            "[Alerts]", "Satiety = true", "Morale = true", "Stamina = true", "Life = true", "Fitness = true", "LowAt = 20",
            "[Timers]", "GlobalGood = ", "GlobalBad = ", "[TimerCategories]", "Calm = ", "FoodAndSickness = ", "Mood = ",
            "EnergyAndSleep = ", "ExerciseAndWeather = ", "HealthAndInjury = ", "Exploration = ",
        })
            Assert.Contains(line, cfg);
        // The header must be the very first log line, so only element 0 of the '\n' split is
        // searched.
        Assert.Contains("===== Vital Signs 0.7.5 started", game.Log.Split('\n')[0]);
    }

    [Fact]
    public async Task HudDrawsTheWorldsData()
    {
        // 2.5 seconds is ten frames, each waiting for the web view to go idle. That gives the page
        // script time to be sent and the HUD time to redraw.
        await game.Run(2.5);
        Assert.Contains("page script sent to CoreUI1 (install 1): the stat bars show the readings", game.Log);
        // The world's Rested buff doubles Stamina's gain over two layers; Wind Chill costs 20%.
        Assert.Equal("+50% / +20%", await game.Hud("document.querySelector('.stat-bar[data-stat=Stamina] .slv-rate').textContent"));
        // Only the first whitespace-separated token of the weight readout is compared, so any text
        // after the numbers does not matter.
        Assert.Equal("6/60", await game.Hud("document.querySelector('.slv-weight').textContent.trim().split(/\\s/)[0]"));
        // "!!" turns the element-or-null into a boolean and String makes it text, because Hud
        // evaluates to a string.
        Assert.Equal("true", await game.Hud("String(!!document.querySelector('.buff[data-buff-id=\"101\"] .slv-stripe'))"));
        Assert.Equal("true", await game.Hud("String(!!document.querySelector('.slv-fit'))"));
        // The poisoning's tooltip lists its cure with the count the bag holds.
        Assert.Matches("Antidote\\D*2", await game.Hud("document.querySelector('.buff[data-buff-id=\"102\"] .slv-tip').textContent"));
    }

    [Fact]
    public async Task LowStatShowsOneToastAndOneLogLine()
    {
        // Morale 10 is under the configured LowAt of 20. Running 18 frames and expecting a single
        // regex match checks that the warning is not repeated each frame.
        game.World.Battle!.Player.Morale.Value = 10;
        await game.Run(4.5);
        Assert.Single(Regex.Matches(game.Log, "warning: Morale Low at 10/100"));
        Assert.Contains("Morale is low", await game.Top("document.getElementById('toolkit-toasts').textContent"));
        // Morale goes back above the threshold, and the extra frames let the plug-in see the
        // recovery before the next test.
        game.World.Battle.Player.Morale.Value = 70;
        await game.Run(2.5);
    }

    [Fact]
    public async Task MultipliersScaleNewBuffsAndMoveRunningOnes()
    {
        // Left is the buff's end time minus the current game time, so this is buff 101's remaining
        // seconds.
        int chill = game.Left(101);
        game.Set("Timers", "GlobalBad", 2f);
        // Doubling GlobalBad moves the already running buff to about twice its remaining time. The
        // ±2 covers whole-second rounding.
        Assert.InRange(game.Left(101), 2 * chill - 2, 2 * chill + 2);
        // A buff started while GlobalBad is 2 is expected to get its scaled length from the start.
        Assert.Equal(2400, game.World.Play(107)!.TimeEndTime - game.World.Battle!._GameTimeManager.GetTotalSeconds());
        game.Set("Timers", "GlobalBad", 1f);
        Assert.InRange(game.Left(101), chill - 2, chill + 2);
    }

    [Fact]
    public async Task TimersTabLoadsAndSaves()
    {
        // The trailing ", ''" makes the expression's value an empty string, so
        // EvaluateExpressionAsync<string> has a string to return.
        await game.Top("document.getElementById('slv-timers-button').click(), ''");
        await game.Run(1);
        Assert.Contains("Sweet Dreams", await game.Top("document.getElementById('slv-timers-body').textContent"));

        // Buff 104 is saved twice, first as 2 and then as 3. The second save leaves the previous
        // file as ".bak", so the file holds 3 and the backup holds 2.
        for (int save = 1; save <= 2; save++)
        {
            await game.Top($"document.getElementById('slv-timers-own-104').value = '{save + 1}'; document.getElementById('slv-timers-save').click(), ''");
            await game.Run(1);
        }
        Assert.Contains("\"104\": 3", File.ReadAllText(game.TimersFile));
        Assert.Contains("\"104\": 2", File.ReadAllText(game.TimersFile + ".bak"));
        Assert.Contains("Saved", await game.Top("document.getElementById('slv-timers-note').textContent"));

        // A save with one category instead of seven is posted straight through the message
        // channel. The refusal must reach both the tab's note and the log.
        await game.Top("window.vuplex.postMessage('slmod|vitalsigns|timers|save|{\"good\":1,\"bad\":1,\"categories\":[0]}'), ''");
        await game.Run(1);
        Assert.Contains("the tab must send 7 category multipliers", await game.Top("document.getElementById('slv-timers-note').textContent"));
        Assert.Contains("tab save refused", game.Log);

        // Clearing own-104 drops that buff's override, and Global Good 1.5 must land in the config
        // file. It is reset right after.
        await game.Top("document.getElementById('slv-timers-own-104').value = ''; document.getElementById('slv-timers-good').value = '1.5'; document.getElementById('slv-timers-save').click(), ''");
        await game.Run(1);
        Assert.Contains("GlobalGood = 1.5", game.ConfigText);
        game.Set("Timers", "GlobalGood", 1f);
    }

    [Fact]
    public async Task OffRemovesTheDrawingWarningsAndMultipliers()
    {
        // With GlobalBad at 2, switching the plug-in off must halve buff 101's remaining time,
        // undoing the multiplier on running buffs.
        game.Set("Timers", "GlobalBad", 2f);
        int scaled = game.Left(101);
        game.Set("VitalSigns", "Enabled", false);
        Assert.InRange(game.Left(101), scaled / 2 - 2, scaled / 2 + 2);
        // Life 5 is below LowAt, yet while disabled no Life warning may be logged and no .slv-el
        // element may remain in the HUD.
        game.World.Battle!.Player.Life.Value = 5;
        await game.Run(2.5);
        Assert.Equal("0", await game.Hud("String(document.querySelectorAll('.slv-el').length)"));
        Assert.DoesNotContain("warning: Life", game.Log);

        int unscaled = game.Left(101);
        // Re-enabling must double the running buff again. Life stays at 5 through this, and the
        // log must still hold no Life warning.
        game.Set("VitalSigns", "Enabled", true);
        Assert.InRange(game.Left(101), 2 * unscaled - 2, 2 * unscaled + 2);
        await game.Run(2.5);
        Assert.NotEqual("0", await game.Hud("String(document.querySelectorAll('.slv-el').length)"));
        Assert.DoesNotContain("warning: Life", game.Log);
        game.Set("Timers", "GlobalBad", 1f);
        game.World.Battle.Player.Life.Value = 80;
    }
}
