// Stand-in for the game's web view (Vuplex) and the UI system that holds it. The rendering is
// handed to Debian's Chromium through PuppeteerSharp: the game's UI pages in ui/ are served under
// one made-up origin by request interception, scripts run in the top page in the order they are
// given, and what a page posts through window.vuplex.postMessage reaches HandleMessageEmitted.
using System.Net;
using System.Runtime.CompilerServices;
using GameCore.HotUpdate;
using PuppeteerSharp;
using Vuplex.WebView;
using Vuplex.WebView.Internal;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        void ExecuteJavaScript(string javaScript, Action<string>? callback);
    }
}

namespace Vuplex.WebView.Internal
{
    public abstract class BaseWebView
    {
        // The game's own handler for what its pages post.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleMessageEmitted(string serializedMessage) => Console.WriteLine("[game] web UI message: " + serializedMessage);
    }
}

namespace GameCore.HotUpdate.ReduxUI
{
    public sealed class ReduxUISystem : BaseSingleton<ReduxUISystem>
    {
        internal WebUILayer? Layer;

        // Null until the world has opened its UI.
        public WebUILayer? GetWebUILayer() => Layer;
    }

    public sealed class WebUILayer
    {
        public CanvasWebViewPrefab canvasWebViewPrefab = new();
    }

    public sealed class CanvasWebViewPrefab
    {
        public IWebView? WebView;
    }

    public sealed class ChromiumWebView : BaseWebView, IWebView
    {
        public const string Origin = "http://game.ui/";

        // Indirect eval runs the script in the page's global scope, as the game's web view does.
        private const string Run = "s => { const r = (0, eval)(s); return r == null ? '' : String(r); }";

        private readonly IBrowser _browser;
        private readonly IPage _page;
        private readonly object _lock = new();
        private Task _last = Task.CompletedTask;

        private ChromiumWebView(IBrowser browser, IPage page)
        {
            _browser = browser;
            _page = page;
        }

        // Every script given so far has run and its callback been called.
        public Task Idle
        {
            get { lock (_lock) return _last; }
        }

        public IPage Page => _page;

        public static async Task<ChromiumWebView> OpenAsync(string uiFolder)
        {
            // Headless unless there is a display to show the window on.
            IBrowser browser = await Puppeteer.LaunchAsync(new LaunchOptions
            {
                ExecutablePath = "/usr/bin/chromium",
                Headless = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")),
                DefaultViewport = null,
                Args = ["--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update",
                    "--disable-sync", "--no-first-run", "--window-size=1280,800"],
            });
            IPage page = (await browser.PagesAsync()).FirstOrDefault() ?? await browser.NewPageAsync();
            var view = new ChromiumWebView(browser, page);
            await page.SetRequestInterceptionAsync(true);
            page.Request += async (_, e) => await Serve(e.Request, uiFolder);
            await page.ExposeFunctionAsync("__vuplexPost", (string message) =>
            {
                view.HandleMessageEmitted(message);
                return true;
            });
            await page.EvaluateExpressionOnNewDocumentAsync(
                "window.vuplex={postMessage:function(m){window.__vuplexPost(typeof m==='string'?m:JSON.stringify(m));}};");
            await page.GoToAsync(Origin + "index.html", WaitUntilNavigation.Load);
            return view;
        }

        public void ExecuteJavaScript(string javaScript, Action<string>? callback) =>
            Queue(async () =>
            {
                string result;
                try { result = await _page.EvaluateFunctionAsync<string>(Run, javaScript) ?? ""; }
                catch (Exception ex) { result = "error: " + ex.Message; }
                callback?.Invoke(result);
            });

        // The game reloads its pages; whatever scripts the pages were given are gone after it.
        public void Reload() => Queue(() => _page.ReloadAsync(null, [WaitUntilNavigation.Load]));

        public async Task CloseAsync()
        {
            await Idle;
            await _browser.CloseAsync();
        }

        private void Queue(Func<Task> work)
        {
            lock (_lock) _last = _last.ContinueWith(_ => work()).Unwrap();
        }

        private static async Task Serve(IRequest request, string uiFolder)
        {
            string name = request.Url.StartsWith(Origin, StringComparison.Ordinal) ? request.Url[Origin.Length..].Split('?')[0] : "";
            string file = Path.Combine(uiFolder, name);
            if (name.Length == 0 || name.Contains("..") || !File.Exists(file))
            {
                await request.RespondAsync(new ResponseData { Status = HttpStatusCode.NotFound, Body = "" });
                return;
            }
            await request.RespondAsync(new ResponseData
            {
                Status = HttpStatusCode.OK,
                ContentType = name.EndsWith(".html", StringComparison.Ordinal) ? "text/html; charset=utf-8" : "application/octet-stream",
                BodyData = await File.ReadAllBytesAsync(file),
            });
        }
    }
}
