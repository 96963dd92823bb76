namespace VitalSigns.Core;

// The web page's lifecycle, one turn at a time: it settles a call, says what the
// mod should send next, and what to log. One call at a time.
public sealed class PageWatch
{
    public const double CheckSeconds = 2;
    public const double AnswerWaitSeconds = 5;
    public const double InstallRetrySeconds = 30;

    public const int MostInstallsLogged = 10;
    public const int MostAnswersLogged = 30;

    // Each answer is logged once; an error could otherwise repeat on every check.
    private readonly HashSet<string> _loggedAnswers = new();

    private PageSend _awaiting;
    private double _answerDueAt;
    private double _nextCheckAt;
    private double _nextInstallAt;
    private bool _isInstallWanted;
    private int _installs;

    // reply: null while the webview has not answered.
    public PageTurn Step(double now, string? reply)
    {
        // While a call is waiting nothing new is sent; with no reply it is settled as unanswered
        // once the wait has passed.
        if (_awaiting != PageSend.Nothing)
        {
            if (reply is null && now < _answerDueAt)
            {
                return new PageTurn(PageSend.Nothing, null);
            }
            return new PageTurn(PageSend.Nothing, Settle(reply ?? NoAnswer, now));
        }
        // A wanted install comes before a check, but only after its retry time.
        if (_isInstallWanted && now >= _nextInstallAt)
        {
            return Send(PageSend.Install, now);
        }
        if (now >= _nextCheckAt)
        {
            return Send(PageSend.Check, now);
        }
        return new PageTurn(PageSend.Nothing, null);
    }

    // The send could not start: the webview is not built, or the call did not reach it.
    public string NotSent(double now) => Settle("no web view", now);

    // The script did not run at all.
    public string RunFailed(double now, string message) => Settle("run failed: " + message, now);

    private PageTurn Send(PageSend send, double now)
    {
        _awaiting = send;
        _answerDueAt = now + AnswerWaitSeconds;
        return new PageTurn(send, null);
    }

    private string? Settle(string answer, double now)
    {
        PageSend send = _awaiting;
        // These answers mean the script never ran, so they say nothing about the page.
        bool isNotRun = answer is NoWebView or NoAnswer
            || answer.StartsWith(RunFailedPrefix, StringComparison.Ordinal);
        _awaiting = PageSend.Nothing;
        _nextCheckAt = now + CheckSeconds;

        // A "nopage" reply to an install is handled like a check, with no install counted.
        if (send == PageSend.Install && !isNotRun && answer != "nopage")
        {
            return SettleInstall(answer, now);
        }
        // A call that reached no answer at all keeps wanting its install.
        if (isNotRun && send == PageSend.Install)
        {
            // A failed install is tried again after the check interval, not the longer retry.
            _nextInstallAt = now + CheckSeconds;
        }
        else if (!isNotRun)
        {
            // Only a "missing" answer turns on the install; any other page answer turns it off.
            _isInstallWanted = answer == "missing";
        }
        return LogOnce(answer, Describe(answer));
    }

    private string? SettleInstall(string answer, double now)
    {
        bool isOn = answer is "ok" or "nobar" or "noplayer";
        _installs++;
        _isInstallWanted = !isOn;
        if (!isOn)
        {
            _nextInstallAt = now + InstallRetrySeconds;
            return LogOnce("install: " + answer,
                $"sending the page script failed, trying again every "
                + $"{InstallRetrySeconds:0}s: {Describe(answer)}");
        }
        // The answer is marked as logged so a later check that gets the same answer stays quiet.
        _loggedAnswers.Add(answer);
        // After 10 installs, successful installs are no longer logged.
        return _installs > MostInstallsLogged
            ? null
            : $"page script sent to CoreUI1 (install {_installs}): {Describe(answer)}";
    }

    private string? LogOnce(string key, string line)
    {
        // After 30 different answers, nothing more is logged.
        if (_loggedAnswers.Count >= MostAnswersLogged || !_loggedAnswers.Add(key))
        {
            return null;
        }
        return line;
    }

    private static string Describe(string answer) => answer switch
    {
        "ok" => "the stat bars show the readings",
        "nobar" => "no stat bars on the HUD right now",
        "noplayer" => "no player to read yet",
        "nopage" => "no CoreUI1 page in the web UI yet (main menu or loading)",
        "missing" => "the page script is not in CoreUI1 (first visit, or the page reloaded); sending it",
        NoWebView => "the game's web UI is not up yet",
        NoAnswer => $"the web UI did not answer within {AnswerWaitSeconds:0}s",
        "install left no script" => "the page script ran but left nothing behind",
        { } text when text.StartsWith(RunFailedPrefix, StringComparison.Ordinal) =>
            "could not run script in the web UI: " + text[RunFailedPrefix.Length..],
        _ => "the page answered: " + answer,
    };

    private const string NoWebView = "no web view";
    private const string NoAnswer = "no answer";
    private const string RunFailedPrefix = "run failed: ";
}
