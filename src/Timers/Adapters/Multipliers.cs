using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using VitalSigns.Timers.Core;

namespace VitalSigns.Timers.Adapters;

/// <summary>
/// The multipliers as they stand now: the good, bad and per-category settings, plus the
/// per-buff file, from which new buffs get their plan.
/// </summary>
internal sealed class Multipliers
{
    private readonly ConfigEntry<float> _good;
    private readonly ConfigEntry<float> _bad;
    private readonly IReadOnlyList<ConfigEntry<float>> _categories;
    private readonly string _overridesPath;
    private readonly Action<string> _log;
    private IReadOnlyDictionary<int, double> _buffs;

    public Multipliers
    (
        ConfigEntry<float> good,
        ConfigEntry<float> bad,
        IReadOnlyList<ConfigEntry<float>> categories,
        string overridesPath,
        Action<string> log
    )
    {
        _good = good;
        _bad = bad;
        _categories = categories;
        _overridesPath = overridesPath;
        _log = log;
        (_buffs, FileProblems) = ReadFile();
    }

    /// <summary>What the per-buff file got wrong when it was read.</summary>
    public IReadOnlyList<string> FileProblems { get; private set; }

    /// <summary>
    /// While off, the current plan leaves every buff unchanged.
    /// </summary>
    public bool IsOn { get; set; } = true;

    /// <summary>
    /// Everything to watch for a change in: the good, bad and category multipliers.
    /// </summary>
    public IEnumerable<ConfigEntryBase> Entries =>
        new ConfigEntryBase[] { _good, _bad }.Concat(_categories);

    /// <summary>
    /// Each category goes into the plan as a non-null value, so every category counts as set.
    /// Values are read at call time, so the plan follows the settings as they stand now.
    /// </summary>
    public MultiplierPlan Current()
    {
        if (!IsOn) return MultiplierPlan.Unchanged;

        return new MultiplierPlan
        (
            _good.Value,
            _bad.Value,
            _categories.Select(c => (double?)c.Value).ToList(),
            _buffs
        );
    }

    /// <summary>
    /// Makes the current plan the one new buffs start with, and moves the ends of the buffs
    /// already running from the old plan to the new one.
    /// </summary>
    public void Apply()
    {
        // Read before Plan is replaced below. Otherwise from and to would be the same plan and no
        // running buff would move.
        var from = BuffHooks.Plan;
        var to = Current();

        BuffHooks.Plan = to;

        var rescaled = RunningBuffs.Rescale(from, to, _log);

        _log($"multipliers: good {to.Good:0.###}, bad {to.Bad:0.###}, " +
             $"{to.Categories.Count(c => c != null)} categories and {to.Buffs.Count} buffs set; " +
             $"{rescaled} running buffs rescaled");
    }

    /// <summary>
    /// Writes what the page saved to the per-buff file and the settings, then applies it.
    ///
    /// The in-memory buffs are replaced wholesale rather than merged, so that an empty list
    /// clears every override rather than leaving the old list in effect.
    /// </summary>
    public void Save(SaveRequest.Accepted save)
    {
        // The file is written first. If writing throws, the in-memory buffs, the settings and the
        // running buffs stay as they were, and the exception reaches the caller.
        WriteFile(save.Buffs);
        _buffs = new Dictionary<int, double>(save.Buffs);
        // The list now comes from the page, not the file, so the file's earlier problems no longer
        // apply.
        FileProblems = Array.Empty<string>();

        // The saved doubles are narrowed to the float settings.
        _good.Value = (float)save.Good;
        _bad.Value = (float)save.Bad;

        // Only indexes both sides have are written. Extra saved categories are ignored, and
        // settings past the saved count keep their value.
        var categories = Math.Min(_categories.Count, save.Categories.Count);
        // A null saved category is written as 0.
        for (var i = 0; i < categories; i++) _categories[i].Value = (float)save.Categories[i].GetValueOrDefault();

        Apply();
    }

    private (IReadOnlyDictionary<int, double> Buffs, IReadOnlyList<string> Problems) ReadFile()
    {
        // No file means no buff has its own multiplier, and there is nothing to report.
        if (!File.Exists(_overridesPath))
            return (new Dictionary<int, double>(), Array.Empty<string>());

        try
        {
            var read = OverrideFile.Read(File.ReadAllText(_overridesPath));

            foreach (var problem in read.Problems) _log("per-buff file: " + problem);

            return (read.Buffs, read.Problems);
        }
        catch (Exception ex)
        {
            _log("could not read the per-buff file, no buff has its own multiplier: " + ex.Message);

            // The exception's message becomes the one problem shown on the page.
            return (new Dictionary<int, double>(), new[] { ex.Message });
        }
    }

    private void WriteFile(IReadOnlyDictionary<int, double> buffs)
    {
        // The previous file is kept beside it before writing, so that a list that didn't
        // work out can be undone by copying it back.
        if (File.Exists(_overridesPath)) File.Copy(_overridesPath, _overridesPath + ".bak", overwrite: true);

        File.WriteAllText(_overridesPath, OverrideFile.Write(buffs));
    }
}
