using System;
using System.IO;
using GameCore.HotUpdate.ReduxUI;
using VitalSigns.Adapters;
using VitalSigns.Timers.Core;
using Vuplex.WebView;
using Vuplex.WebView.Internal;

namespace VitalSigns.Timers.Adapters;

/// <summary>
/// The web UI's bridge to the timers tab: the page's script, kept installed, and the calls
/// the page is answered with.
/// </summary>
internal sealed class WebPage
{
    private const float CheckSeconds = 2f;
    /// <summary>
    /// Must match the embedded resource's manifest name, or Install throws.
    /// </summary>
    private const string TabResource = "VitalSigns.timers.js";

    /// <summary>
    /// Posts the noscript message through the webview bridge. The guard keeps it from erroring
    /// where window.vuplex isn't defined.
    /// </summary>
    private const string NoScriptReply =
        "window.vuplex&&window.vuplex.postMessage('slmod|vitalsigns|timers|noscript')";

    private readonly Action<string> _log;
    private string _script;
    private float _nextCheckAt;

    private bool _hasReportedRunFailure;

    public WebPage(Action<string> log) => _log = log;

    /// <summary>
    /// Every few seconds, asks the page whether the tab's script is there; a page without
    /// it answers with a noscript message, which gets the script installed.
    /// </summary>
    public void KeepInstalled(float now)
    {
        // Throttled to one check per CheckSeconds. For example, a check at 10.5 means the next
        // comes at 12.5 or later.
        if (now < _nextCheckAt) return;
        _nextCheckAt = now + CheckSeconds;

        // While window.__slvtimers is truthy, the || stops there and nothing is posted.
        Run("window.__slvtimers||" + NoScriptReply);
    }

    public void Install()
    {
        // Logged only when the script was actually run.
        if (Run(Script())) _log("tab script sent to the web UI");
    }

    public void Call(string javaScript) => Run(javaScript);

    private bool Run(string javaScript)
    {
        // Before the web UI layer and its view exist, nothing runs and the result is false.
        var view = GameSingleton.Existing<ReduxUISystem>()?.GetWebUILayer()?.canvasWebViewPrefab?.WebView;
        if (view == null) return false;

        try
        {
            view.ExecuteJavaScript(javaScript, null);

            return true;
        }
        catch (Exception ex)
        {
            if (!_hasReportedRunFailure)
                _log("could not run script in the web UI (reported once): " + ex.Message);
            _hasReportedRunFailure = true;

            return false;
        }
    }

    /// <summary>The tab's script, read once from the embedded resource.</summary>
    private string Script() => _script ??= Resource(TabResource);

    /// <summary>Given a named resource, load it.</summary>
    internal static string Resource(string name)
    {
        using var stream = typeof(WebPage).Assembly.GetManifestResourceStream(name)
                           ?? throw new InvalidOperationException(name + " is not embedded");
        using var reader = new StreamReader(stream);

        return reader.ReadToEnd();
    }
}
