// Stand-in for the game's battle logic (GameCore.HotUpdate.Battle.Logic): the game clock, the
// player with stats and bag, and buffs with the effects that count them down. Buff lengths go
// through the three points the game decides them at, so the plug-in's hooks see every one.
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate.Battle.Logic;

public sealed class BattleLogicWorld : BaseSingleton<BattleLogicWorld>
{
    public BTEffectManager _BTEffectManager = new();
    public GameTimeManager _GameTimeManager = new();
    public PlayerModel Player = new();
}

public sealed class GameTimeManager
{
    internal double Seconds;

    public int GetTotalSeconds() => (int)Seconds;
}

// One stat of the player, with the ratios its gains and losses are scaled by on their own.
public sealed class StatModel
{
    public float Value;
    public float Max = 100;
    public float NaturalGain;
    public float NaturalLoss;
}

public sealed class PlayerModel
{
    public StatModel Satiety = new(), Morale = new(), Stamina = new(), Life = new(), Fitness = new();
    public BagModel Bag = new();
    public BuffComponent Buffs = new();
    // Well Fed on the game clock; -1 while the player is not Well Fed.
    public int WellFedFrom = -1;
    public int WellFedUntil = -1;
}

public sealed class BagModel
{
    public Dictionary<int, int> Items = new();
    public Dictionary<int, float> ItemWeights = new();
    public int CarryWeightMax = 60;
    public int Overweight = 45;

    public int GetCarryWeight() => (int)Math.Round(Items.Sum(item => item.Value * ItemWeights.GetValueOrDefault(item.Key)));

    public int GetCarryWeightMax() => CarryWeightMax;

    public int GetOverweight() => Overweight;

    public int GetItemCount(int itemId) => Items.GetValueOrDefault(itemId);
}

public sealed class BuffArgs
{
    public Config_Buff config = null!;
    public int TimeEndTime;
    public int EffectBtArgsID;
    public int Layers = 1;
}

// The effect that counts a buff down; its lifetime is what the HUD draws the buff's time against.
public sealed class BtArgs
{
    public int ID;
    public float CurLifeDuration;
    public float MaxLifeDuration;
}

// A saved buff: its config id, the seconds it had left and its layers.
public sealed record SavedBuff(int Id, float Seconds, int Layers = 1);

public sealed class BuffComponent : Il2CppObjectBase
{
    public Il2CppSystem.Collections.Generic.Dictionary<int, BuffArgs> buffArgsMap;

    public BuffComponent() => buffArgsMap = new Il2CppSystem.Collections.Generic.Dictionary<int, BuffArgs>();

    // A wrapper from a pointer sees the live map of the component at that pointer.
    public BuffComponent(IntPtr pointer) : base(pointer) =>
        buffArgsMap = (Owner(pointer) as BuffComponent)?.buffArgsMap ?? new Il2CppSystem.Collections.Generic.Dictionary<int, BuffArgs>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadGame(List<SavedBuff> saved)
    {
        buffArgsMap.Clear();
        foreach (SavedBuff buff in saved)
        {
            if (!ConfigManager.Instance._Config_Buff_Dict.TryGetValue(buff.Id, out Config_Buff? config)) continue;
            PlayBuff(0, config, buff.Seconds);
            buffArgsMap[buff.Id].Layers = buff.Layers;
        }
    }

    // seconds -1 asks the game for the buff's own length: its base time with the ratio and bonus
    // the effect manager adds.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public BuffArgs PlayBuff(int casterId, Config_Buff config, float seconds)
    {
        BattleLogicWorld world = BattleLogicWorld.Instance;
        BTEffectManager effects = world._BTEffectManager;
        float length = seconds == -1f
            ? config.BuffDuring * (1 + effects.TriggerBuffDuringFix(this, config)) + effects.TriggerBuffDuringAdd(this, config)
            : seconds;
        int now = world._GameTimeManager.GetTotalSeconds();
        BtArgs effect = effects.Start(length);
        var buff = new BuffArgs
        {
            config = config,
            TimeEndTime = length > 0 ? now + (int)Math.Round(length) : -1,
            EffectBtArgsID = effect.ID,
        };
        buffArgsMap[config.ID] = buff;
        return buff;
    }

    internal void Remove(int id) => buffArgsMap.Remove(id);
}

public sealed class BTEffectManager
{
    private readonly Dictionary<int, BtArgs> _effects = new();
    private int _lastId;

    // What the running effects add to every buff's length: a ratio of its base time, and seconds.
    public float DuringFix;
    public float DuringAdd;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float TriggerBuffDuringFix(BuffComponent owner, Config_Buff config) => DuringFix;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float TriggerBuffDuringAdd(BuffComponent owner, Config_Buff config) => DuringAdd;

    public BtArgs? GetBtArgsById(int id) => _effects.GetValueOrDefault(id);

    internal BtArgs Start(float length)
    {
        var effect = new BtArgs { ID = ++_lastId, CurLifeDuration = length, MaxLifeDuration = length };
        _effects[effect.ID] = effect;
        return effect;
    }

    internal void Pass(float seconds)
    {
        foreach (BtArgs effect in _effects.Values) effect.CurLifeDuration = Math.Max(0, effect.CurLifeDuration - seconds);
    }
}
