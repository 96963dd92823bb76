using System;
using System.Collections.Concurrent;
using System.Threading;
using HarmonyLib;
using VitalSigns.Timers.Core;
using Vuplex.WebView.Internal;

namespace VitalSigns.Timers.Adapters;

/// <summary>
/// Picks up the timers tab's messages where the web UI emits them, before the game handles
/// them, and queues them for <see cref="TabTicker"/> to read from Update.
/// </summary>
internal static class PageMessages
{
    /// <summary>
    /// Concurrent, so enqueueing and dequeueing need no lock whatever thread the prefix runs on.
    /// </summary>
    private static readonly ConcurrentQueue<PageCommand> Queue = new();

    private static int _hasReportedFailure;

    /// <summary>
    /// Does nothing until Apply sets it.
    /// </summary>
    private static Action<string> _log = _ => { };

    /// <summary>
    /// One patch on the webview's message entry. Our prefix takes our own messages by
    /// returning false, which makes Harmony skip the original method for them.
    /// </summary>
    public static void Apply(Harmony harmony, Action<string> log)
    {
        _log = log;

        try
        {
            harmony.Patch
            (
                AccessTools.Method(typeof(BaseWebView), "HandleMessageEmitted"),
                prefix: new HarmonyMethod(typeof(PageMessages), nameof(TakeOurs))
            );
            log("listening for tab messages");
        }
        catch (Exception ex)
        {
            // Without this the tab would show nothing with nothing said; with it, a
            // webview that no longer has that method says so once.
            log("could not hook tab messages, the Timers tab will not load: " + ex.Message);
        }
    }

    /// <summary>The oldest message not yet taken. Only the game's main thread reads this.</summary>
    public static bool TryTake(out PageCommand command)
    {
        if (Queue.TryDequeue(out var next))
        {
            command = next;
            return true;
        }

        // A placeholder for the out parameter. Callers must go by the return value and ignore this
        // command.
        command = new PageCommand.Unknown("");
        return false;
    }

    /// <param name="serializedMessage">The message as the page sent it.</param>
    private static bool TakeOurs(string serializedMessage)
    {
        try
        {
            // True lets Harmony run the original method, so messages that aren't ours reach the
            // game untouched.
            if (!PageCommand.IsOurs(serializedMessage)) return true;

            Queue.Enqueue(PageCommand.Parse(serializedMessage));

            return false;
        }
        catch (Exception ex)
        {
            ReportOnce(ex);
            // On failure the message is passed on, so a parse error never swallows a message the
            // game needs.
            return true;
        }
    }

    /// <summary>Once, ever: this prefix runs for every message the game's webview emits.</summary>
    private static void ReportOnce(Exception ex)
    {
        // The exchange makes "once" hold even when two threads fail at the same moment.
        if (Interlocked.Exchange(ref _hasReportedFailure, 1) == 0)
            _log("reading a web UI message failed, it was passed on to the game (reported once): " + ex);
    }
}
