/*
 * Turns a prefixed message string into one of four command records. Strings lacking the prefix, or
 * with an unrecognised verb, become Unknown carrying the whole original message.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VitalSigns.Timers.Core;

public abstract record PageCommand
{
    public const string Prefix = "slmod|vitalsigns|timers|";
    private const string LoadVerb = "load";
    private const string NoScriptVerb = "noscript";
    private const string SaveVerb = "save|";

    /// <summary>
    /// The private constructor keeps the nested records as the only subtypes.
    /// </summary>
    private PageCommand() { }

    public sealed record Load : PageCommand;
    public sealed record Save(string Json) : PageCommand;
    public sealed record NoScript : PageCommand;
    public sealed record Unknown(string Message) : PageCommand;

    public static bool IsOurs(string? message) =>
        message != null && message.StartsWith(Prefix, StringComparison.Ordinal);

    public static PageCommand Parse(string message) {
        if (!IsOurs(message))
            return new Unknown(message);
        var rest = message.Substring(Prefix.Length);
        if (rest == LoadVerb) return new Load();
        if (rest == NoScriptVerb) return new NoScript();
        // Everything after the save verb is kept verbatim, so Prefix + "save|{}" gives Save("{}").
        // No JSON parsing happens here.
        if (rest.StartsWith(SaveVerb, StringComparison.Ordinal))
            return new Save(rest.Substring(SaveVerb.Length));
        return new Unknown(message);
    }
}
