// Replacement for the toolkit plug-in's toasts: a box in the game's web UI top page with the
// source, title and body; a toast with the same key replaces the one showing.
using System.Text.Json;
using GameCore.HotUpdate;
using GameCore.HotUpdate.ReduxUI;

namespace ExiledToolkit;

public enum ToastKind
{
    Info,
    Warning,
}

public sealed class ToastRequest
{
    public ToastRequest(string source, string title)
    {
        Source = source;
        Title = title;
    }

    public string Source { get; }
    public string Title { get; }
    public string Body { get; set; } = "";
    public ToastKind Kind { get; set; } = ToastKind.Info;
    public string Key { get; set; } = "";
}

// IsNone: the toast was not shown.
public readonly record struct ToastResult(bool IsNone);

public static class Toasts
{
    private const string Script = """
        (function(t){
          var box=document.getElementById('toolkit-toasts');
          if(!box){box=document.createElement('div');box.id='toolkit-toasts';
            box.style.cssText='position:fixed;top:48px;right:12px;width:300px;z-index:1000;font-family:sans-serif';
            document.body.appendChild(box);}
          var old=t.key&&box.querySelector('[data-key="'+CSS.escape(t.key)+'"]');
          var el=document.createElement('div');el.className='toolkit-toast '+t.kind;el.dataset.key=t.key;
          el.style.cssText='margin-top:6px;padding:8px;color:#eee;background:'+(t.kind==='warning'?'#6a3a1a':'#2a3a4a')+
            ';border:1px solid '+(t.kind==='warning'?'#e0a040':'#7090b0');
          [['small',t.source],['b',t.title],['div',t.body]].forEach(function(p){var c=document.createElement(p[0]);
            c.textContent=p[1];c.style.display='block';el.appendChild(c);});
          if(old)box.replaceChild(el,old);else box.appendChild(el);
          setTimeout(function(){if(el.parentNode)el.parentNode.removeChild(el);},8000);
          return 'shown';
        })
        """;

    public static ToastResult Show(ToastRequest request)
    {
        // Declined while the game's web UI is not up.
        var view = BaseSingleton<ReduxUISystem>.IsInstanceCreated ? ReduxUISystem.Instance.GetWebUILayer()?.canvasWebViewPrefab.WebView : null;
        if (view == null) return new ToastResult(true);
        string toast = JsonSerializer.Serialize(new
        {
            source = request.Source,
            title = request.Title,
            body = request.Body,
            kind = request.Kind == ToastKind.Warning ? "warning" : "info",
            key = request.Key,
        });
        view.ExecuteJavaScript(Script + "(" + toast + ")", null);
        return new ToastResult(false);
    }
}
