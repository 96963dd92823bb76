using System;
using System.Collections.Generic;
using GameCore.HotUpdate.Battle.Logic;
using VitalSigns.Adapters;
using VitalSigns.Timers.Core;

namespace VitalSigns.Timers.Adapters;

/// <summary>
/// Moves the ends of buffs that are already running from what the old multipliers gave them
/// to what the new ones give, together with the lifetime of the effect that counts them down.
/// </summary>
internal static class RunningBuffs
{
    /// <summary>How many buffs had their end moved.</summary>
    public static int Rescale(MultiplierPlan from, MultiplierPlan to, Action<string> log)
    {
        var world = GameSingleton.Existing<BattleLogicWorld>();
        var effects = world?._BTEffectManager;
        var clock = world?._GameTimeManager;

        // Outside a battle world there are no running buffs to move, so the count is 0.
        if (effects == null || clock == null) return 0;

        var now = clock.GetTotalSeconds();
        var done = 0;

        // Iterating a copy means the game's map is not being enumerated while its buffs are
        // changed.
        foreach (var component in BuffHooks.LiveComponents())
        foreach (var buff in Running(component))
        {
            try
            {
                // Only buffs whose end actually moved are counted.
                if (Rescale(buff, from, to, effects, now)) done++;
            }
            catch (Exception ex)
            {
                // One buff in an unexpected state shouldn't take the rest of them with it.
                log("could not move one running buff's end, it keeps its time: " + ex.Message);
            }
        }

        return done;
    }

    /// <summary>
    /// The running buffs one component knows of, copied out of the game's map.
    /// </summary>
    private static List<BuffArgs> Running(BuffComponent component)
    {
        var running = new List<BuffArgs>();
        var map = component.buffArgsMap;

        if (map == null) return running;

        foreach (var buff in map.Values) if (buff != null) running.Add(buff);

        return running;
    }

    private static bool Rescale(BuffArgs buff, MultiplierPlan from, MultiplierPlan to, BTEffectManager effects, int now)
    {
        // Only a buff with a config, an end time and a visible timer is moved.
        var config = buff.config;
        // A TimeEndTime of -1 is left alone. So is a buff whose timer is hidden.
        if (config == null || buff.TimeEndTime == -1 || !Scope.IsTimedVisible(config.IsHide, config.BuffDuring)) return false;

        var kind = new BuffKind(config.ID, config.IsGood, config.BuffDisplayType);

        // Seconds left in game time. For example, an end of 130 at now 100 gives 30.
        var left = (double)buff.TimeEndTime - now;

        // A null from Scaling.Remaining means this buff is not moved.
        if (Scaling.Remaining(left, from.For(kind).Value, to.For(kind).Value) is not { } remaining) return false;

        // For example, 30 seconds left becoming 60 gives a ratio of 2.
        var ratio = remaining / left;

        var effect = effects.GetBtArgsById(buff.EffectBtArgsID);

        // Rounded to whole seconds and capped at int.MaxValue so the cast can't overflow. For
        // example, now 100 with 59.6 remaining gives 160.
        buff.TimeEndTime = (int)Math.Min(int.MaxValue, now + Math.Round(remaining));

        if (effect != null)
        {
            // The effect's lifetime left and the total its bar is drawn against move by
            // the same ratio as the buff's end.
            effect.CurLifeDuration = (float)(effect.CurLifeDuration * ratio);
            effect.MaxLifeDuration = (float)(effect.MaxLifeDuration * ratio);
        }

        return true;
    }
}
