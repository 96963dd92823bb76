/*
 * Scales buff timers by patching the game's buff component and effect manager with Harmony, taking
 * factors from a shared multiplier plan. Apply installs all five patches or none. Afterwards the
 * two duration postfixes rewrite values the game returns, and the PlayBuff prefix rewrites the
 * time it is passed; each asks Multiplier for a factor. A load counter, raised by the LoadGame
 * prefix and lowered by its finalizer, turns scaling off while saved buffs load. Components met by
 * the hooks are kept by weak handle for LiveComponents.
 */
using System;
using System.Collections.Generic;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;
using Il2CppInterop.Runtime;
using VitalSigns.Adapters;
using VitalSigns.Timers.Core;

namespace VitalSigns.Timers.Adapters;

// Every buff's duration funnels through three points: the stat the game reads for each buff, the
// same stat as it adds a new buff, and the moment a buff is applied. Scale all three and the buff
// runs that much longer or shorter.
internal static class BuffHooks
{
    /// <summary>
    /// Swapped whole by the setter and read once per call, so one hook never mixes two plans.
    /// </summary>
    private static volatile MultiplierPlan _plan = MultiplierPlan.Unchanged;
    private static int _loadingDepth;
    /// <summary>
    /// Keeps the log to the first hook failure.
    /// </summary>
    private static bool _hasReportedFailure;
    private static Action<string> _log = _ => { };

    // Native pointer of each buff component seen, with a weak handle that tells whether the
    // object is still alive.
    private static readonly Dictionary<nint, nint> Seen = new Dictionary<nint, nint>();

    public static MultiplierPlan Plan
    {
        get { return _plan; }
        set { _plan = value; }
    }

    public static bool Apply(Harmony harmony, Action<string> log)
    {
        _log = log;
        try
        {
            Type component = typeof(BuffComponent);
            Type manager = typeof(BTEffectManager);
            harmony.Patch(AccessTools.Method(component, "LoadGame"),
                prefix: Hook("BeforeLoad"), finalizer: Hook("AfterLoad"));
            harmony.Patch(AccessTools.Method(manager, "TriggerBuffDuringFix"), postfix: Hook("AfterRatio"));
            harmony.Patch(AccessTools.Method(manager, "TriggerBuffDuringAdd"), postfix: Hook("AfterBonus"));
            // A prefix, so the changed time argument is what the game's own PlayBuff then uses.
            harmony.Patch(AccessTools.Method(component, "PlayBuff"), prefix: Hook("BeforePlay"));
            log("buff time hooks in");
            return true;
        }
        catch (Exception ex)
        {
            // Unpatch first: a half-installed patch set must never be left behind.
            harmony.UnpatchAll(harmony.Id);
            log("could not hook buff times, every buff keeps the game's own time: " + ex.Message);
            return false;
        }
    }

    // The buff components seen so far that are still alive; dead ones are dropped.
    public static List<BuffComponent> LiveComponents()
    {
        List<BuffComponent> result = new List<BuffComponent>();
        List<nint> gone = new List<nint>();
        // Dead entries are gathered and removed after the loop because a Dictionary cannot be
        // changed while it is enumerated.
        foreach (KeyValuePair<nint, nint> entry in Seen)
        {
            nint pointer = entry.Key;
            nint handle = entry.Value;
            // An entry counts as alive only while its weak handle still resolves to the same
            // pointer.
            if (IL2CPP.il2cpp_gchandle_get_target(handle) == pointer)
            {
                result.Add(new BuffComponent(pointer));
            }
            else
            {
                gone.Add(pointer);
            }
        }

        foreach (nint pointer in gone)
        {
            IL2CPP.il2cpp_gchandle_free(Seen[pointer]);
            Seen.Remove(pointer);
        }

        return result;
    }

    /// <summary>
    /// Harmony finds each patch by name on this class and fills __instance, __result and __N (the
    /// argument at index N) by name.
    /// </summary>
    private static HarmonyMethod Hook(string name)
    {
        return new HarmonyMethod(typeof(BuffHooks), name);
    }

    // While a component loads a saved game, its times are left as the game stored them.
    private static void BeforeLoad(BuffComponent __instance)
    {
        _loadingDepth++;
        Remember(__instance);
    }

    /// <summary>
    /// Returning the exception unchanged lets any failure of LoadGame propagate as before; the
    /// guard keeps the counter from going below zero.
    /// </summary>
    private static Exception AfterLoad(Exception __exception)
    {
        if (_loadingDepth > 0)
        {
            _loadingDepth--;
        }

        return __exception;
    }

    private static void AfterRatio(Config_Buff __1, ref float __result)
    {
        try
        {
            if (Multiplier(__1) is double multiplier)
            {
                __result = Scaling.Ratio(__result, multiplier, __1.BuffDuring);
            }
        }
        catch (Exception ex)
        {
            ReportOnce(ex);
        }
    }

    private static void AfterBonus(Config_Buff __1, ref float __result)
    {
        try
        {
            if (Multiplier(__1) is double multiplier)
            {
                __result = Scaling.Bonus(__result, multiplier);
            }
        }
        catch (Exception ex)
        {
            ReportOnce(ex);
        }
    }

    private static void BeforePlay(BuffComponent __instance, Config_Buff __1, ref float __2)
    {
        try
        {
            Remember(__instance);
            // Remember runs before this check so a component is tracked even when a time of -1 is
            // passed on untouched.
            if (__2 == -1f)
            {
                return;
            }

            if (Multiplier(__1) is double multiplier)
            {
                __2 = Scaling.Passed(__2, multiplier);
            }
        }
        catch (Exception ex)
        {
            ReportOnce(ex);
        }
    }

    private static double? Multiplier(Config_Buff config)
    {
        MultiplierPlan plan = _plan;
        // Null makes the calling hook keep the game's value: while loading, with no config, when
        // the plan changes nothing, for buffs that are not both timed and visible, or for a factor
        // Limits treats as one.
        if (_loadingDepth > 0 || config == null || !plan.ChangesAnything)
        {
            return null;
        }

        if (!Scope.IsTimedVisible(config.IsHide, config.BuffDuring))
        {
            return null;
        }

        double value = plan.For(new BuffKind(config.ID, config.IsGood, config.BuffDisplayType)).Value;
        return Limits.IsOne(value) ? null : value;
    }

    private static void Remember(BuffComponent component)
    {
        if (component == null)
        {
            return;
        }

        nint pointer = component.Pointer;
        // A stored handle whose target is no longer this pointer belongs to an object that has
        // gone; it is freed before being replaced, so no handle leaks.
        if (Seen.TryGetValue(pointer, out nint handle))
        {
            if (IL2CPP.il2cpp_gchandle_get_target(handle) == pointer)
            {
                return;
            }

            IL2CPP.il2cpp_gchandle_free(handle);
        }

        // Weak, without resurrection tracking, so holding it never keeps the component alive.
        Seen[pointer] = IL2CPP.il2cpp_gchandle_new_weakref(pointer, false);
    }

    private static void ReportOnce(Exception ex)
    {
        if (_hasReportedFailure)
        {
            return;
        }

        _hasReportedFailure = true;
        _log("a buff time hook failed, that buff kept the game's time (reported once): " + ex);
    }
}
