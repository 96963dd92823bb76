using System;
using GameCore.HotUpdate.ReduxUI;
using VitalSigns.Core;
using VitalSigns.Timers.Adapters;
using Vuplex.WebView;

namespace VitalSigns.Adapters;

/// <summary>
/// The HUD page and the warnings, turn by turn: PageWatch says what to send, HeldData keeps
/// unchanged data from being sent again, and each call's reply comes back through a ReplySlot.
/// </summary>
internal sealed class VsPage
{
    /// <summary>
    /// Must match the embedded resource's manifest name, or the install throws.
    /// </summary>
    private const string ScriptResource = "VitalSigns.vitals.js";

    private readonly Action<string> _log;
    private readonly Func<bool> _hasOtherFitnessBar;
    private readonly PageWatch _watch = new();
    private readonly HeldData _held = new();
    private readonly ReplySlot _slot = new();
    private readonly AlertWatch _alertWatch = new();
    private string? _script;

    public VsPage(Action<string> log, Func<bool> hasOtherFitnessBar)
    {
        _log = log;
        _hasOtherFitnessBar = hasOtherFitnessBar;
    }

    /// <summary>Set through OptionalLive; read on the next turn.</summary>
    public Options Options { get; set; } = new();

    public AlertOptions Alerts { get; set; } = new();

    /// <summary>While off, the page is sent no player, so it removes everything it drew.</summary>
    public bool IsOn { get; set; } = true;

    /// <param name="now">Unity's unscaled time, which the page's waits run on.</param>
    public void Tick(float now)
    {
        string? reply = _slot.Take();
        if (reply != null) _held.Answered(reply);

        PageTurn turn = _watch.Step(now, reply);
        Log(turn.LogLine);
        if (turn.Send == PageSend.Nothing) return;

        bool isChinese = GameLanguage.IsChinese();
        Vitals? vitals = IsOn ? VitalsReader.Read(isChinese, Options.Tooltips) : null;

        // Warnings go on the same turns whether or not the page answers. No player, or off, resets
        // the watch, so a drop that happened meanwhile does not fire later.
        foreach (Alert alert in _alertWatch.Step(vitals?.Levels, vitals?.Fitness, Alerts))
            AlertToast.Show(alert, isChinese, _log);

        string data = vitals == null
            ? PageData.NoPlayer
            : PageData.Of(vitals, GameTexts.Names(isChinese), isChinese, Options, _hasOtherFitnessBar());
        int gameNow = vitals?.Now ?? 0;
        Send(turn.Send == PageSend.Install
            ? PageCalls.Install(Script(), gameNow, _held.ToInstall(data))
            : PageCalls.Check(gameNow, _held.ToSend(data)), now);
    }

    private void Send(string call, float now)
    {
        IWebView? view = GameSingleton.Existing<ReduxUISystem>()?.GetWebUILayer()?.canvasWebViewPrefab?.WebView;
        if (view == null)
        {
            _held.Answered(null);
            Log(_watch.NotSent(now));
            return;
        }

        int number = _slot.Open();
        try
        {
            // The reply comes on the web view's thread; the slot hands it to the next turn.
            view.ExecuteJavaScript(call, reply => _slot.Offer(number, reply));
        }
        catch (Exception ex)
        {
            _held.Answered(null);
            Log(_watch.RunFailed(now, ex.Message));
        }
    }

    private void Log(string? line)
    {
        if (line != null) _log(line);
    }

    /// <summary>The page script, read once from the embedded resource.</summary>
    private string Script() => _script ??= WebPage.Resource(ScriptResource);
}
