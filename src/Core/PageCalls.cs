using System.Globalization;

namespace VitalSigns.Core;

// The calls sent to the game's web UI: each finds the CoreUI1 frame and hands the
// page script the data.
public static class PageCalls
{
    private const string Api = "w.__slvitals";

    /// <summary>
    /// A frame whose location cannot be read throws and is passed over instead of ending the
    /// search.
    /// </summary>
    private const string FindFrame =
        "var fs=document.querySelectorAll('iframe'),w=null;" +
        "for(var i=0;i<fs.length;i++){var c=fs[i].contentWindow;if(!c)continue;" +
        "try{if(!/CoreUI1\\.html/i.test(String(c.location)))continue;}catch(e){continue;}" +
        "w=c;break;}if(!w)return 'nopage';";

    // Answers with what the page script returns; "missing" means the script is not
    // there, "nopage" that no CoreUI1 frame was found.
    public static string Check(int now, string? data) => Wrap(
        $"if(!{Api})return 'missing';" + Apply(now, data));

    // Writes the script in and turns it on with the same data.
    public static string Install(string script, int now, string? data) => Wrap(
        $"w.eval({Quote(script)});if(!{Api})return 'install left no script';" +
        Apply(now, data));

    /// <summary>
    /// With no data, apply gets only the time.
    /// </summary>
    private static string Apply(int now, string? data) =>
        $"return String({Api}.apply({Number(now)}{(data is null ? "" : "," + data)}));";

    /// <summary>
    /// Every call answers with a string; a thrown error comes back as "error: " and its message
    /// instead of escaping.
    /// </summary>
    private static string Wrap(string body) =>
        "(function(){try{" + FindFrame + body + "}catch(e){return 'error: '+e;}})()";

    private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);

    // Quotes text as a JavaScript string literal.
    public static string Quote(string text)
    {
        var builder = new System.Text.StringBuilder(text.Length + 2).Append('"');
        for (int i = 0; i < text.Length; i++)
        {
            char value = text[i];
            // Control characters and the two line separators go out as \u escapes.
            if (value < ' ' || value is '\u2028' or '\u2029')
            {
                builder.Append("\\u").Append(((int)value).ToString(
                    "x4", CultureInfo.InvariantCulture));
                continue;
            }
            switch (value)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                default: builder.Append(value); break;
            }
        }
        return builder.Append('"').ToString();
    }
}
