using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate;
using PuppeteerSharp;
using Xunit;

namespace VitalSigns.Tests;

// Harmony and the plug-in's statics are per process: one plug-in, loaded as the example host
// loads it, serves every job test, and those tests never run side by side.
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class PluginCollection : ICollectionFixture<PluginFixture>
{
    public const string Name = "plug-in";
}

public sealed class PluginFixture : IAsyncLifetime
{
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "vitalsigns-" + Guid.NewGuid().ToString("N"));
    public World World { get; private set; } = null!;
    public Plugin Plugin { get; private set; } = null!;

    public string Log => File.ReadAllText(Path.Combine(Root, "vital-signs.log"));
    public string ConfigText => File.ReadAllText(Path.Combine(Root, "config", "com.dev.survivallog.vitalsigns.cfg"));
    public string TimersFile => Path.Combine(Root, "config", "VitalSigns.Timers.json");

    public async Task InitializeAsync()
    {
        Paths.BepInExRootPath = Root;
        Paths.ConfigPath = Path.Combine(Root, "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        // The world's own timed events are left out: each test changes what it needs.
        World = World.Load(Path.Combine(AppContext.BaseDirectory, "world.json"), withEvents: false);
        foreach ((string guid, string version) in World.Plugins)
            IL2CPPChainloader.Instance.Plugins[guid] = new PluginInfo(new BepInPlugin(guid, guid, version));
        await World.OpenUIAsync();
        Plugin = new Plugin();
        Plugin.Load();
        await Run(3);
    }

    public async Task DisposeAsync()
    {
        await World.CloseAsync();
        Directory.Delete(Root, recursive: true);
    }

    // Frames of a quarter second, each waiting for the web view to answer, as a game's frames
    // would over that time.
    public async Task Run(double seconds)
    {
        for (double passed = 0; passed < seconds; passed += 0.25)
        {
            World.Tick(0.25f);
            await World.WebView!.Idle;
        }
    }

    public void Set(string section, string key, object value) => Plugin.Config[section, key].BoxedValue = value;

    public Task<string> Top(string expression) => World.WebView!.Page.EvaluateExpressionAsync<string>(expression);

    public Task<string> Hud(string expression) =>
        World.WebView!.Page.Frames.First(frame => frame.Url.Contains("CoreUI1")).EvaluateExpressionAsync<string>(expression);

    public int Left(int buffId) =>
        World.Battle!.Player.Buffs.buffArgsMap[buffId].TimeEndTime - World.Battle._GameTimeManager.GetTotalSeconds();
}
