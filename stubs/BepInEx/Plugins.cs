// Stand-in for BepInEx 6 (IL2CPP): the plug-in attributes, paths, the chainloader's list of loaded
// plug-ins and BasePlugin, as the host sets them up before it loads a plug-in.
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string guid, string name, string version)
    {
        GUID = guid;
        Name = name;
        Version = System.Version.Parse(version);
    }

    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInDependency : Attribute
{
    public enum DependencyFlags
    {
        HardDependency = 1,
        SoftDependency = 2,
    }

    public BepInDependency(string guid, string versionRange)
    {
        DependencyGUID = guid;
        VersionRange = versionRange;
        Flags = DependencyFlags.HardDependency;
    }

    public BepInDependency(string guid, DependencyFlags flags)
    {
        DependencyGUID = guid;
        VersionRange = "";
        Flags = flags;
    }

    public string DependencyGUID { get; }
    public string VersionRange { get; }
    public DependencyFlags Flags { get; }
}

// Set by the host before any plug-in loads.
public static class Paths
{
    public static string BepInExRootPath { get; set; } = "BepInEx";
    public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
}

public sealed class PluginInfo
{
    public PluginInfo(BepInPlugin metadata) => Metadata = metadata;

    public BepInPlugin Metadata { get; }
}

public abstract class BasePlugin
{
    protected BasePlugin()
    {
        BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException(GetType().Name + " has no BepInPlugin attribute");
        Log = Logger.CreateLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
    }

    public ManualLogSource Log { get; }

    public ConfigFile Config { get; }

    public abstract void Load();

    // Creates the component as Il2CppInterop would, through its pointer constructor, and hands it
    // to the frame loop that calls its Update every frame.
    public T AddComponent<T>() where T : MonoBehaviour
    {
        T component = (T)Activator.CreateInstance(typeof(T), MonoBehaviour.NewPointer())!;
        MonoBehaviour.Start(component);
        return component;
    }
}
