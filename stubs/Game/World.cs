// Stand-in for the running game: loads a world file into the game's singletons, opens its web UI
// and ticks it: the clocks, buffs ending, the world's timed events, the frame loop and the HUD's
// own bars.
using System.Text.Json;
using System.Text.Json.Serialization;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;

namespace GameCore.HotUpdate;

public sealed class World
{
    private static readonly string[] StatKeys = ["Satiety", "Morale", "Stamina", "Life"];

    private readonly WorldFile _file;
    private readonly List<WorldEvent> _events;
    private double _realSeconds;
    private bool _isSaveLoaded;
    private string? _hud;

    private World(WorldFile file, bool withEvents)
    {
        _file = file;
        _events = withEvents ? file.Events.OrderBy(e => e.At).ToList() : new List<WorldEvent>();
    }

    // The plug-ins the host lists as loaded beside this one, by GUID with their versions.
    public IReadOnlyDictionary<string, string> Plugins => _file.Plugins;

    // Settings the player changes at given real seconds, for the host to apply.
    public IReadOnlyList<SettingChange> Settings => _file.Settings;

    public ChromiumWebView? WebView { get; private set; }

    public BattleLogicWorld? Battle => BaseSingleton<BattleLogicWorld>.IsInstanceCreated ? BattleLogicWorld.Instance : null;

    // Without its events the world changes only as its caller says, as a test needs.
    public static World Load(string path, bool withEvents = true)
    {
        WorldFile file = JsonSerializer.Deserialize<WorldFile>(File.ReadAllText(path), new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            Converters = { new JsonStringEnumConverter() },
        })!;
        var world = new World(file, withEvents);

        var config = new ConfigManager();
        foreach (Config_Buff buff in file.Buffs) config._Config_Buff_Dict[buff.ID] = buff;
        foreach (Config_Effect effect in file.Effects) config._Config_Effect_Dict[effect.ID] = effect;
        foreach (Config_Item item in file.Items) config._Config_Item_Dict[item.ID] = item;
        foreach (Config_Action action in file.Actions) config._Config_Action_Dict[action.ID] = action;
        foreach (Config_FoodType food in file.FoodTypes) config._Config_FoodType_Dict[food.ID] = food;
        config.customCache.EnglishLanguageMap = file.Texts.GetValueOrDefault("English");
        config.customCache.ChineseLanguageMap = file.Texts.GetValueOrDefault("Chinese");
        BaseSingleton<ConfigManager>.Set(config);
        BaseSingleton<SettingManager>.Set(new SettingManager { Language = file.Language });
        BaseSingleton<ReduxUISystem>.Set(new ReduxUISystem());
        Toolset.TimeScale = file.TimeScale;

        var battle = new BattleLogicWorld { Player = file.Player };
        battle._GameTimeManager.Seconds = file.StartSeconds;
        battle._BTEffectManager.DuringFix = file.BuffTimeRatio;
        battle._BTEffectManager.DuringAdd = file.BuffTimeBonus;
        BaseSingleton<BattleLogicWorld>.Set(battle);
        return world;
    }

    public async Task OpenUIAsync()
    {
        WebView = await ChromiumWebView.OpenAsync(Path.Combine(AppContext.BaseDirectory, "ui"));
        ReduxUISystem.Instance.Layer = new WebUILayer { canvasWebViewPrefab = { WebView = WebView } };
        SyncHud(force: true);
    }

    public async Task CloseAsync()
    {
        if (WebView != null) await WebView.CloseAsync();
        WebView = null;
        if (BaseSingleton<ReduxUISystem>.IsInstanceCreated) ReduxUISystem.Instance.Layer = null;
    }

    // Back to the main menu: the battle world is gone, the rest stays loaded.
    public void ToMenu() => BaseSingleton<BattleLogicWorld>.Set(null);

    // Plays a buff as the game does, its length decided by the game (and so by any hooks).
    public BuffArgs? Play(int buffId) =>
        Battle is { } battle && ConfigManager.Instance._Config_Buff_Dict.TryGetValue(buffId, out Config_Buff? config)
            ? battle.Player.Buffs.PlayBuff(0, config, -1f)
            : null;

    public void Tick(float realSeconds)
    {
        // The game loads the save on its first frame, after the plug-ins have loaded.
        if (!_isSaveLoaded && Battle is { } loading) loading.Player.Buffs.LoadGame(_file.RunningBuffs);
        _isSaveLoaded = true;
        _realSeconds += realSeconds;
        UnityEngine.Time.unscaledTime += realSeconds;
        if (Battle is { } battle)
        {
            battle._GameTimeManager.Seconds += realSeconds * Toolset.TimeScale;
            battle._BTEffectManager.Pass(realSeconds * Toolset.TimeScale);
            int now = battle._GameTimeManager.GetTotalSeconds();
            foreach (BuffArgs buff in battle.Player.Buffs.buffArgsMap.Values.ToList())
                if (buff.TimeEndTime != -1 && buff.TimeEndTime <= now) battle.Player.Buffs.Remove(buff.config.ID);
        }
        while (_events.Count > 0 && _events[0].At <= _realSeconds)
        {
            Happen(_events[0]);
            _events.RemoveAt(0);
        }
        UnityEngine.MonoBehaviour.RunFrame();
        SyncHud(force: false);
    }

    private void Happen(WorldEvent e)
    {
        PlayerModel? player = Battle?.Player;
        if (e.Stat != null && player != null) Stat(player, e.Stat).Value = e.Value;
        if (e.Play != 0) Play(e.Play);
        if (e.Reload && WebView != null)
        {
            WebView.Reload();
            _hud = null;
        }
        if (e.Menu) ToMenu();
    }

    public static StatModel Stat(PlayerModel player, string key) => key switch
    {
        "Satiety" => player.Satiety,
        "Morale" => player.Morale,
        "Stamina" => player.Stamina,
        "Life" => player.Life,
        _ => player.Fitness,
    };

    // The HUD's own bars and buff row follow the world's state; sent only when it changed.
    private void SyncHud(bool force)
    {
        if (WebView == null) return;
        ConfigManager config = ConfigManager.Instance;
        PlayerModel? player = Battle?.Player;
        string state = JsonSerializer.Serialize(new
        {
            stats = player == null ? [] : StatKeys.Select(key => new object[]
            {
                key, config.GetLocalTxt("Stat_" + key), Stat(player, key).Value, Stat(player, key).Max,
                config.GetLocalTxt("Stat_" + key + "_Tip"),
            }).ToArray(),
            buffs = player == null ? [] : player.Buffs.buffArgsMap.Values.Where(b => !b.config.IsHide).OrderBy(b => b.config.ID)
                .Select(b => new object[] { b.config.ID, config.GetLocalTxt(b.config.Name), b.config.IsGood, config.GetLocalTxt(b.config.Des) })
                .ToArray(),
            inventory = config.GetLocalTxt("UI_Inventory"),
        });
        if (!force && state == _hud) return;
        _hud = state;
        WebView.ExecuteJavaScript("(function(){var f=document.querySelector('iframe');var w=f&&f.contentWindow;" +
            "if(!w||!w.hud)return 'nohud';w.hud.set(" + state + ");return 'ok';})()", result =>
            {
                // The frame may still be loading after a reload; the next tick sends it again.
                if (result != "ok") _hud = null;
            });
    }

    public sealed class WorldFile
    {
        public LanguageType Language = LanguageType.English;
        public int TimeScale = 60;
        public int StartSeconds;
        public float BuffTimeRatio;
        public float BuffTimeBonus;
        public Dictionary<string, string> Plugins = new();
        public Dictionary<string, Dictionary<string, string>> Texts = new();
        public List<Config_Buff> Buffs = new();
        public List<Config_Effect> Effects = new();
        public List<Config_Item> Items = new();
        public List<Config_Action> Actions = new();
        public List<Config_FoodType> FoodTypes = new();
        public PlayerModel Player = new();
        public List<SavedBuff> RunningBuffs = new();
        public List<WorldEvent> Events = new();
        public List<SettingChange> Settings = new();
    }

    // Something the game itself causes at a given real second.
    public sealed class WorldEvent
    {
        public double At;
        public string? Stat;
        public float Value;
        public int Play;
        public bool Reload;
        public bool Menu;
    }
}

// A setting the player changes at a given real second: its section, key and new value.
public sealed record SettingChange(double At, string Section, string Key, string Value);
