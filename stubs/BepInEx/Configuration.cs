// Stand-in for BepInEx's configuration: entries bound into a .cfg file that is read at the start,
// written whenever an entry is bound or changed, and whose changes are raised to watchers.
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

public sealed class ConfigFile
{
    private readonly string _path;
    private readonly Dictionary<string, string> _saved = new();
    private readonly List<ConfigEntryBase> _entries = new();

    public ConfigFile(string path)
    {
        _path = path;
        if (!File.Exists(path)) return;
        string section = "";
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
            else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var at)
                _saved[section + "/" + line[..at].Trim()] = line[(at + 1)..].Trim();
        }
    }

    // The host's settings screen finds an entry by its section and key.
    public ConfigEntryBase this[string section, string key] =>
        _entries.First(entry => entry.Section == section && entry.Key == key);

    /// <summary>
    /// Binding the same section and key twice adds a second entry here, and the indexer finds the
    /// first; BepInEx instead returns the existing entry for the same type and throws for another.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? description = null)
    {
        var entry = new ConfigEntry<T>(this, section, key, defaultValue, description ?? new ConfigDescription(""));
        if (_saved.TryGetValue(section + "/" + key, out string? text))
        {
            try { entry.BoxedValue = Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)!; }
            catch (FormatException) { }
        }
        _entries.Add(entry);
        Save();
        return entry;
    }

    internal void Save()
    {
        var text = new StringBuilder();
        foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(entry => entry.Section))
        {
            text.Append('[').Append(section.Key).Append("]\n\n");
            foreach (ConfigEntryBase entry in section)
            {
                foreach (string line in entry.Description.Description.Split('\n')) text.Append("## ").Append(line).Append('\n');
                text.Append(entry.Key).Append(" = ").Append(entry.ValueText).Append("\n\n");
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, text.ToString());
    }
}

public abstract class ConfigEntryBase
{
    private readonly ConfigFile _file;

    protected ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description)
    {
        _file = file;
        Section = section;
        Key = key;
        Description = description;
    }

    public string Section { get; }
    public string Key { get; }
    public ConfigDescription Description { get; }

    public event EventHandler? SettingChanged;

    public abstract object BoxedValue { get; set; }

    /// <summary>
    /// Every value is lowercased here, strings included, whereas BepInEx lowercases only booleans.
    /// </summary>
    internal string ValueText => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture)!.ToLowerInvariant();

    protected void Changed()
    {
        _file.Save();
        SettingChanged?.Invoke(this, EventArgs.Empty);
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        : base(file, section, key, description) => _value = description.Clamp(defaultValue);

    public T Value
    {
        get => _value;
        set
        {
            T clamped = Description.Clamp(value);
            if (EqualityComparer<T>.Default.Equals(clamped, _value)) return;
            _value = clamped;
            Changed();
        }
    }

    public override object BoxedValue
    {
        get => _value!;
        // The value is converted with Convert.ChangeType, so the text "true" sets a bool; BepInEx
        // casts with (T)value and throws on a mismatched type.
        set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}

public sealed class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase? AcceptableValues { get; }

    internal T Clamp<T>(T value) => AcceptableValues is null ? value : (T)AcceptableValues.Clamp(value!);
}

public abstract class AcceptableValueBase
{
    internal abstract object Clamp(object value);
}

public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    internal override object Clamp(object value) =>
        value is T typed ? (typed.CompareTo(MinValue) < 0 ? MinValue : typed.CompareTo(MaxValue) > 0 ? MaxValue : typed) : value;
}
