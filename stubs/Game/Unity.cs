// Stand-in for Unity: MonoBehaviour components, the unscaled clock and the frame loop that calls
// each component's Update.
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine;

public class MonoBehaviour : Il2CppObjectBase
{
    private static readonly System.Collections.Generic.List<MonoBehaviour> Running = new();

    public MonoBehaviour(IntPtr pointer) : base(pointer) { }

    internal static void Start(MonoBehaviour component)
    {
        lock (Running) Running.Add(component);
    }

    // One frame: every component's Update, as Unity calls it.
    internal static void RunFrame()
    {
        MonoBehaviour[] components;
        lock (Running) components = Running.ToArray();
        foreach (MonoBehaviour component in components)
            component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
    }
}

public static class Time
{
    public static float unscaledTime { get; internal set; }
}
