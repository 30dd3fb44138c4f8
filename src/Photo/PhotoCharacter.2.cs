using System.Collections.Generic;
using UnityEngine;

namespace BetterCamera.Photo;

/// Hides the player's character model in photo mode, for taking pictures of other things
/// without the player in the frame.
internal static class PhotoCharacter
{
    /// <summary>
    /// Maps each renderer to its enabled state from before it was first hidden.
    /// </summary>
    private static readonly Dictionary<Renderer, bool> Hidden = new Dictionary<Renderer, bool>();
    private static readonly List<Renderer> Renderers = new List<Renderer>();

    public static bool IsHidden { get; private set; }

    public static void Toggle()
    {
        // Turning hiding off restores at once; turning it on takes effect at the next Apply.
        IsHidden = !IsHidden;

        if (!IsHidden)
        {
            Restore();
        }
    }

    /// Disables every renderer under the player's visual, remembering the original state of
    /// each one the first time it is seen.
    public static void Apply(Player player)
    {
        if (!IsHidden || player == null || player.m_visual == null)
        {
            return;
        }

        // Includes inactive children and refills the shared list rather than allocating a new one
        // per call.
        player.m_visual.GetComponentsInChildren(true, Renderers);

        foreach (var renderer in Renderers)
        {
            // Only the first state is kept, since on later calls the renderer is already disabled
            // by this code.
            if (!Hidden.ContainsKey(renderer))
            {
                Hidden[renderer] = renderer.enabled;
            }

            renderer.enabled = false;
        }
    }

    public static void Reset()
    {
        IsHidden = false;
        Restore();
    }

    private static void Restore()
    {
        foreach (var entry in Hidden)
        {
            // Renderers destroyed since they were hidden are skipped.
            if (entry.Key != null)
            {
                entry.Key.enabled = entry.Value;
            }
        }

        Hidden.Clear();
    }
}
