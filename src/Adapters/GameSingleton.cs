using GameCore.HotUpdate;

namespace VitalSigns.Adapters;

/// <summary>Singletons that exist whenever game data is loaded — never created on the main menu.</summary>
internal static class GameSingleton
{
    /// <summary>
    /// Checks IsInstanceCreated first so that reading Instance never creates a singleton.
    /// </summary>
    public static T? Existing<T>() where T : BaseSingleton<T>, new() =>
        BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance : null;
}
