// The host's part, in the order BepInEx and the game do it: paths, the loaded plug-ins, the game
// world with its web UI, the plug-in's Load, then frames in real time. Settings the world file
// changes at given seconds are set as the mod manager's settings screen would.
// Usage: dotnet run --project example -- [world.json] [seconds, 0 runs until stopped]
using System.Diagnostics;
using System.Globalization;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate;
using VitalSigns;

string worldPath = args.Length > 0 ? args[0] : "example/world.json";
double seconds = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 60;

// A folder of its own, so a second run reads what the first saved.
string root = Path.GetFullPath(Path.Combine("run", "BepInEx"));
Paths.BepInExRootPath = root;
Paths.ConfigPath = Path.Combine(root, "config");
Directory.CreateDirectory(Paths.ConfigPath);

World world = World.Load(worldPath);
foreach ((string guid, string version) in world.Plugins)
    IL2CPPChainloader.Instance.Plugins[guid] = new PluginInfo(new BepInPlugin(guid, guid, version));
await world.OpenUIAsync();

var plugin = new Plugin();
plugin.Load();

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.Cancel();
};
List<SettingChange> settings = world.Settings.OrderBy(change => change.At).ToList();
var clock = Stopwatch.StartNew();
double last = 0;
while (!stop.IsCancellationRequested && (seconds <= 0 || clock.Elapsed.TotalSeconds < seconds))
{
    try { await Task.Delay(100, stop.Token); }
    catch (OperationCanceledException) { break; }
    double now = clock.Elapsed.TotalSeconds;
    while (settings.Count > 0 && settings[0].At <= now)
    {
        SettingChange change = settings[0];
        settings.RemoveAt(0);
        Console.WriteLine($"[host] setting {change.Section}/{change.Key} = {change.Value}");
        plugin.Config[change.Section, change.Key].BoxedValue = change.Value;
    }
    world.Tick((float)(now - last));
    last = now;
}
await world.CloseAsync();
