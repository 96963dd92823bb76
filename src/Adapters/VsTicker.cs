using System;
using UnityEngine;

namespace VitalSigns.Adapters;

/// <summary>
/// Hands each frame's time to the HUD page, on the game's main thread.
/// </summary>
public sealed class VsTicker : MonoBehaviour
{
    /// <summary>
    /// Set from outside before the component is added; Update does nothing until Page is.
    /// </summary>
    internal static VsPage? Page;

    internal static Action<string> Log = _ => { };

    private static bool _hasReportedFailure;

    /// <summary>
    /// Il2CppInterop needs this pointer constructor on a MonoBehaviour it injects.
    /// </summary>
    public VsTicker(IntPtr pointer) : base(pointer) { }

    private void Update()
    {
        if (Page == null) return;

        try
        {
            Page.Tick(Time.unscaledTime);
        }
        catch (Exception ex)
        {
            // This runs every frame, so a failure that stays is reported once.
            if (!_hasReportedFailure)
                Log("the HUD page failed (reported once): " + ex);
            _hasReportedFailure = true;
        }
    }
}
