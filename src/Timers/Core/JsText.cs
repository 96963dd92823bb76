using System.Globalization;
using System.Text;

namespace VitalSigns.Timers.Core;

/// <summary>Text handed to Unity's embedded browser <b>as JavaScript</b>, and the one rule for
/// making it safe to be that.
/// <para>Pure character rules: no Unity, and testable without the game on Windows.</para></summary>
public static class JsText
{
    private const char LineSeparator = '\u2028';
    private const char ParagraphSeparator = '\u2029';

    /// <summary><paramref name="text"/> as a double-quoted JavaScript string literal.
    /// A quote and a backslash are escaped with a backslash; a control character, a line or
    /// paragraph separator and <c>&lt;</c> are written as <c>\uXXXX</c>, so the text can never
    /// end the string or close a <c>script</c> element it is inlined into.</summary>
    public static string Literal(string? text)
    {
        // A null is written as the empty literal "".
        var value = text ?? "";
        var sb = new StringBuilder(value.Length + 2).Append('"');
        foreach (var ch in value)
        {
            switch (ch)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case < ' ' or '<' or LineSeparator or ParagraphSeparator: sb.Append("\\u").Append(((int)ch).ToString("x4", CultureInfo.InvariantCulture)); break;
                default: sb.Append(ch); break;
            }
        }
        return sb.Append('"').ToString();
    }
}
