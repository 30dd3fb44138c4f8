/*
 * Hides the local player's model for photos by switching off every renderer under its visual,
 * inactive ones included, and later puts each back as it was. Toggle only flips the flag, so Apply
 * must keep being called to cover renderers that appear later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BetterCamera.Photo;

// Lets you take photos without the model in the way.
internal static class PhotoCharacter
{
    public static bool IsHidden { get; private set; }
    private static readonly Dictionary<Renderer, bool> Hidden = new();
    private static readonly List<Renderer> Renderers = [];

    public static void Toggle()
    {
        IsHidden = !IsHidden;
        if (!IsHidden)
            Restore();
    }

    // Disables the model's renderers, remembering whether each was enabled.
    public static void Apply(Player player)
    {
        if (!IsHidden || player == null || player.m_visual == null)
            return;
        player.m_visual.GetComponentsInChildren(true, Renderers);
        foreach (Renderer renderer in Renderers)
        {
            // Only the first state is kept, so repeated Apply calls don't overwrite it with the
            // false they set themselves.
            if (!Hidden.ContainsKey(renderer))
                Hidden[renderer] = renderer.enabled;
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
        foreach (KeyValuePair<Renderer, bool> entry in Hidden)
            if (entry.Key != null) entry.Key.enabled = entry.Value;
        Hidden.Clear();
    }
}
