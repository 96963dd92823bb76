/*
 * Builds the JavaScript that is run in the tab page and reads back what the page sends to save.
 * DataCall and SavedCall call a receiver on the page's window only if it exists. They carry either
 * the plan's JSON from DataJson or a saved flag and message. ReadSave parses the page's JSON into
 * a SaveRequest, refusing unreadable shapes and clamping out-of-range numbers with a note for each
 * change.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VitalSigns.Timers.Core;

public static class TabPage
{
    private const string Receiver = "window.__slvtimers";

    public static string DataCall(
        MultiplierPlan plan,
        IReadOnlyList<BuffEntry> buffs,
        int timeScale,
        IReadOnlyList<string> problems)
    {
        // The && guard makes the call do nothing while the page has not defined the receiver; the
        // JSON is pasted in as a JavaScript object literal.
        return Receiver + "&&" + Receiver + ".data(" + DataJson(plan, buffs, timeScale, problems) + ")";
    }

    public static string SavedCall(bool isSaved, string message)
    {
        return Receiver + "&&" + Receiver + ".saved(" + (isSaved ? "true" : "false") + "," + JsText.Literal(message) + ")";
    }

    public static string DataJson(
        MultiplierPlan plan,
        IReadOnlyList<BuffEntry> buffs,
        int timeScale,
        IReadOnlyList<string> problems)
    {
        using MemoryStream stream = new MemoryStream();
        // The writer is disposed in its own block so it flushes into the stream before ToArray
        // reads it.
        using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            writer.WriteNumber("good", plan.Good);
            writer.WriteNumber("bad", plan.Bad);
            writer.WriteStartArray("categories");
            foreach (double? category in plan.Categories)
            {
                // A category with no own value (null) is written as 0, the same value "own" uses
                // for a buff with no entry.
                writer.WriteNumberValue(category.GetValueOrDefault());
            }

            writer.WriteEndArray();
            writer.WriteNumber("min", Limits.Min);
            writer.WriteNumber("max", Limits.Max);
            writer.WriteNumber("timeScale", timeScale);
            WriteBuffs(writer, plan, buffs);
            writer.WriteStartArray("problems");
            foreach (string problem in problems)
            {
                writer.WriteStringValue(problem);
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        // The JSON is embedded in script source, so U+2028 and U+2029, which older JavaScript
        // treats as line breaks inside strings, and "<", which could end a script block, are
        // written as escapes; all three read back as the same characters once parsed.
        return Encoding.UTF8.GetString(stream.ToArray())
            .Replace("\u2028", "\\u2028")
            .Replace("\u2029", "\\u2029")
            .Replace("<", "\\u003c");
    }

    // Nothing the tab sends is trusted: unknown fields are left alone, values that cannot be read
    // make the whole save a refusal, and values out of range are fixed and reported.
    public static SaveRequest ReadSave(string json)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;
            List<string> notes = new List<string>();
            // Checks run in order and stop at the first refusal: an object, then numeric good and
            // bad, then exactly MultiplierPlan.CategoryCount readable categories.
            if (root.ValueKind != JsonValueKind.Object)
            {
                return new SaveRequest.Refused("the tab sent something that is not a save");
            }

            if (!TryNumber(root, "good", out double good) || !TryNumber(root, "bad", out double bad))
            {
                return new SaveRequest.Refused("the global multipliers are missing");
            }

            List<double?>? categories = Categories(root, notes);
            if (categories == null)
            {
                return new SaveRequest.Refused("the tab must send 7 category multipliers");
            }

            Dictionary<int, double> buffs;
            // A missing buffs field is not a refusal; it just means no per-buff values.
            if (root.TryGetProperty("buffs", out JsonElement buffsElement))
            {
                buffs = OverrideFile.Entries(buffsElement, notes);
            }
            else
            {
                buffs = new Dictionary<int, double>();
            }

            return new SaveRequest.Accepted(
                Global(good, "Global Good", notes),
                Global(bad, "Global Bad", notes),
                categories,
                buffs,
                notes);
        }
        catch (JsonException ex)
        {
            // Only JsonException becomes a refusal, with its message passed on to the tab.
            return new SaveRequest.Refused("the tab sent broken JSON: " + ex.Message);
        }
    }

    private static void WriteBuffs(Utf8JsonWriter writer, MultiplierPlan plan, IReadOnlyList<BuffEntry> buffs)
    {
        writer.WriteStartArray("buffs");
        foreach (BuffEntry entry in buffs)
        {
            // The resolved factor and its source are written next to the buff's own value so the
            // page can show both.
            Resolved resolved = plan.For(entry.Kind);
            writer.WriteStartObject();
            writer.WriteNumber("id", entry.Id);
            writer.WriteBoolean("good", entry.IsGood);
            writer.WriteNumber("cat", entry.Category);
            writer.WriteNumber("seconds", entry.Seconds);
            writer.WriteNumber("own", plan.Buffs.TryGetValue(entry.Id, out double own) ? own : 0.0);
            writer.WriteNumber("mult", resolved.Value);
            writer.WriteString("from", resolved.Source.ToString().ToLowerInvariant());
            writer.WriteString("nameEn", entry.NameEn);
            writer.WriteString("nameZh", entry.NameZh);
            writer.WriteString("descEn", entry.DescEn);
            writer.WriteString("descZh", entry.DescZh);
            writer.WriteEndObject();
        }

        writer.WriteEndArray();
    }

    // Null means the shape was not seven numbers; an invalid number is fixed and reported instead.
    private static List<double?>? Categories(JsonElement root, List<string> notes)
    {
        // Any shape other than an array of exactly CategoryCount numbers returns null, which
        // ReadSave turns into a refusal; a wrong count is caught before any item is read.
        if (!root.TryGetProperty("categories", out JsonElement element) ||
            element.ValueKind != JsonValueKind.Array ||
            element.GetArrayLength() != MultiplierPlan.CategoryCount)
        {
            return null;
        }

        List<double?> categories = new List<double?>();
        int index = 0;
        foreach (JsonElement item in element.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Number || !item.TryGetDouble(out double entered))
            {
                return null;
            }

            // Limits.Override may return null, which the note reports as "use global"; index keeps
            // the 0-based position for the note.
            double? category = Limits.Override(entered, out bool wasChanged);
            if (wasChanged)
            {
                notes.Add("category " + index + ": " + Show(entered) + " was changed to " +
                    (category.HasValue ? Show(category.Value) : "use global"));
            }

            categories.Add(category);
            index++;
        }

        return categories;
    }

    private static double Global(double value, string name, List<string> notes)
    {
        double result = Limits.Global(value, out bool wasChanged);
        if (wasChanged)
        {
            notes.Add(name + ": " + Show(value) + " was changed to " + Show(result));
        }

        return result;
    }

    private static bool TryNumber(JsonElement root, string name, out double value)
    {
        // Assigned first because the out value must be set even when the property is missing or
        // not a number.
        value = 0.0;
        return root.TryGetProperty(name, out JsonElement element) &&
            element.ValueKind == JsonValueKind.Number &&
            element.TryGetDouble(out value);
    }

    /// <summary>
    /// Invariant culture with at most three decimals, so 1.23456 shows as "1.235" and 2.0 as "2".
    /// </summary>
    private static string Show(double value)
    {
        return value.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
