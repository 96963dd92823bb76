// Stand-in for BepInEx 6's IL2CPP chainloader: the plug-ins loaded, by GUID, filled by the host.
namespace BepInEx.Unity.IL2CPP;

public sealed class IL2CPPChainloader
{
    public static IL2CPPChainloader Instance { get; } = new();

    public Dictionary<string, PluginInfo> Plugins { get; } = new();
}
