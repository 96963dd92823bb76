using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VitalSigns.Timers.Core;

namespace VitalSigns.Timers.Adapters;

/// <summary>
/// Keeps the timers tab installed while it's on, and answers its messages on the game's
/// main thread from Update.
/// </summary>
public sealed class TabTicker : MonoBehaviour
{
    /// <summary>
    /// Page and Settings are set from outside; Update does nothing until both are.
    /// </summary>
    internal static WebPage Page;

    internal static Multipliers Settings;

    internal static Action<string> Log = _ => { };

    internal static bool IsOn = true;

    private static bool _hasReportedFailure;

    /// <summary>
    /// Il2CppInterop needs this pointer constructor on a MonoBehaviour it injects.
    /// </summary>
    public TabTicker(IntPtr pointer) : base(pointer) { }

    private void Update()
    {
        // The page that classifies buffs, or the settings that decide what it gets, is not
        // there yet, so this frame has nothing to offer and the next one tries again.
        if (Page == null || Settings == null) return;

        try
        {
            // While off, the script is no longer kept installed, but queued messages are still
            // answered.
            if (IsOn) Page.KeepInstalled(Time.unscaledTime);

            while (PageMessages.TryTake(out var command)) Answer(command, Page, Settings);
        }
        catch (Exception ex)
        {
            // This runs every frame, so a failure that stays is reported once.
            if (!_hasReportedFailure)
                Log("the Timers tab failed (reported once): " + ex);
            // After the first failure, later failures are silent.
            _hasReportedFailure = true;
        }
    }

    private static void Answer(PageCommand command, WebPage page, Multipliers settings)
    {
        switch (command)
        {
            case PageCommand.NoScript:
                page.Install();
                break;
            case PageCommand.Load:
                // FileProblems holds the read problems only until the first save clears them.
                SendData(page, settings, settings.FileProblems);
                break;
            case PageCommand.Save save:
                Save(save.Json, page, settings);
                break;
            case PageCommand.Unknown unknown:
                Log("unknown tab message: " + unknown.Message);
                break;
        }
    }

    private static void Save(string json, WebPage page, Multipliers settings)
    {
        switch (TabPage.ReadSave(json))
        {
            case SaveRequest.Accepted accepted:
                Write(accepted, page, settings);
                break;
            // Nothing is written; the page is told why.
            case SaveRequest.Refused refused:
                Log("tab save refused: " + refused.Problem);
                page.Call(TabPage.SavedCall(false, refused.Problem));
                break;
        }
    }

    private static void Write(SaveRequest.Accepted accepted, WebPage page, Multipliers settings)
    {
        try
        {
            settings.Save(accepted);
        }
        catch (Exception ex)
        {
            Log("could not save the multipliers: " + ex.Message);
            page.Call(TabPage.SavedCall(false, ex.Message));
            // On failure the page gets the error and no fresh data.
            return;
        }

        // Notes are logged only once the save has succeeded.
        foreach (var note in accepted.Notes) Log("tab save: " + note);

        page.Call(TabPage.SavedCall(true, ""));

        // Resent rather than echoed, so what is showing is what got written.
        SendData(page, settings, accepted.Notes);
    }

    private static void SendData(WebPage page, Multipliers settings, IReadOnlyList<string> problems)
    {
        // With no buff list, the page still gets the multipliers.
        var buffs = GameBuffs.Entries(Log) ?? Array.Empty<BuffEntry>();
        var scale = TimeScale();

        page.Call(TabPage.DataCall(settings.Current(), buffs, scale, problems));
    }

    /// <summary>The game's time scale, or 0 where it can't be read.</summary>
    private static int TimeScale()
    {
        try
        {
            return GameCore.HotUpdate.Toolset.TimeScale;
        }
        catch (Exception)
        {
            return 0;
        }
    }
}
