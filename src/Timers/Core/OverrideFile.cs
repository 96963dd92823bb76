using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace VitalSigns.Timers.Core;

/// <summary>What there is to say about an override file: the multipliers it asked for, and one
/// line per thing that could not be used.</summary>
public sealed record OverrideRead(
    IReadOnlyDictionary<int, double> Buffs,
    IReadOnlyList<string> Problems);

/// <summary>The timer override file's format. It is pure string-and-number rules with no Unity and
/// no disk, and it is testable without the game on Windows, as with <see cref="BuffText"/> and
/// <see cref="JsText"/>.
/// <para>It is JSON with a <c>buffs</c> object of buff ID to multiplier. A value that is not a
/// number, and a JSON that does not parse at all, are reported; the file still loads with the
/// entries that could be read.</para></summary>
public static class OverrideFile
{
    /// <summary>The key the per-buff entries live in.</summary>
    private const string BuffsKey = "buffs";

    /// <summary>A read tolerant of comments, which are skipped, and of a trailing comma after the
    /// last value.</summary>
    private static readonly JsonDocumentOptions Lenient = new()
    {
        CommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    /// <summary>What <paramref name="json"/> says. Whitespace is not a problem, and the result is
    /// empty with nothing to say.</summary>
    public static OverrideRead Read(string json)
    {
        var problems = new List<string>();
        // Null, empty and whitespace-only text all give an empty read with no problems, so a blank
        // file is not reported.
        if (string.IsNullOrWhiteSpace(json))
            return new OverrideRead(new Dictionary<int, double>(), problems);

        try
        {
            // Lenient skips comments and accepts a trailing comma, so a hand-edited file with
            // either one still parses.
            using var document = JsonDocument.Parse(json, Lenient);

            // A root that is an array or a number, or an object without "buffs", gives one problem
            // line and no entries.
            if (document.RootElement.ValueKind != JsonValueKind.Object
                || !document.RootElement.TryGetProperty(BuffsKey, out var buffsProperty))
            {
                problems.Add($"the file has no \"{BuffsKey}\" object, so no buff has its own multiplier");
                return new OverrideRead(new Dictionary<int, double>(), problems);
            }

            var buffs = Entries(buffsProperty, problems);
            return new OverrideRead(buffs, problems);
        }
        catch (JsonException error)
        {
            problems.Add($"the file is not valid JSON, so no buff has its own multiplier: {error.Message}");
            return new OverrideRead(new Dictionary<int, double>(), problems);
        }
    }

    /// <summary>The <paramref name="buffs"/> object, read entry by entry: a key is a buff ID
    /// (<paramref name="problems"/> answers for a key that is not one — "buff_1" — and for a value
    /// that is not a number and for one outside
    /// <see cref="Limits.Min"/>–<see cref="Limits.Max"/>), and a later entry for a buff already
    /// listed takes that buff's value.</summary>
    public static Dictionary<int, double> Entries(JsonElement buffs, List<string> problems)
    {
        var result = new Dictionary<int, double>();
        if (buffs.ValueKind != JsonValueKind.Object)
        {
            problems.Add($"\"{BuffsKey}\" is not an object of buff ID to multiplier");
            return result;
        }

        foreach (var property in buffs.EnumerateObject())
        {
            // NumberStyles.None rejects a sign, spaces and decimals, so "+5", " 5" and "5.0" are
            // all skipped. Together with id <= 0, this means only positive IDs are kept. An ID too
            // large for int fails TryParse and is reported the same way.
            if (!int.TryParse(property.Name, NumberStyles.None, CultureInfo.InvariantCulture, out var id) || id <= 0)
            {
                problems.Add($"\"{property.Name}\" is not a buff ID, skipped");
                continue;
            }

            // A quoted number such as "2" has the String kind and is reported, not converted.
            if (property.Value.ValueKind != JsonValueKind.Number || !property.Value.TryGetDouble(out var multiplier))
            {
                problems.Add($"buff {id}: the multiplier is not a number, skipped");
                continue;
            }

            var kept = Limits.Override(multiplier, out var servedDifferently);

            // If an entry is dropped or clamped, exactly one line is added for it. A zero adds
            // none, because Override does not flag it.
            if (servedDifferently)
                problems.Add(kept is { } restored
                    ? $"buff {id}: {Show(multiplier)} is outside {Show(Limits.Min)} to {Show(Limits.Max)}, used {Show(restored)}"
                    : $"buff {id}: {Show(multiplier)} is not a multiplier, skipped");

            // The indexer overwrites, so with duplicate keys the last one in the file wins.
            if (kept is { } value)
                result[id] = value;
        }
        return result;
    }

    /// <summary>The file's text: indented UTF-8 JSON, ordered by buff ID so every write leaves the
    /// same file behind, with multipliers rounded to four decimals.</summary>
    public static string Write(IReadOnlyDictionary<int, double> buffs)
    {
        using var stream = new MemoryStream();
        // The writer must be disposed, which flushes it, before ToArray; otherwise the stream may
        // still be empty.
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
        {
            writer.WriteStartObject();
            writer.WriteStartObject(BuffsKey);
            // Ordering by ID gives the same text on every write, whatever order the dictionary is
            // in.
            foreach (var (id, multiplier) in buffs.OrderBy(pair => pair.Key))
                writer.WriteNumber(id.ToString(CultureInfo.InvariantCulture), Math.Round(multiplier, 4));
            writer.WriteEndObject();
            writer.WriteEndObject();
        }

        // The trailing newline makes the file end with a line break.
        return Encoding.UTF8.GetString(stream.ToArray()) + "\n";
    }

    /// <summary>A multiplier for a message: 4, 0.5, 12.125 — at most three decimals, no trailing zeros.</summary>
    private static string Show(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
}
