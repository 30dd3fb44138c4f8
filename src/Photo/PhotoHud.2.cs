using System.Collections.Generic;
using UnityEngine;

namespace BetterCamera.Photo;

/// Hides the player's own HUD in photo mode, scaling each element away rather than disabling
/// it. The whole HUD is toggled per element by the game's code every frame, so disabling any
/// of it would fight that.
internal static class PhotoHud
{
    /// <summary>
    /// Maps each element to its scale from before it was first hidden.
    /// </summary>
    private static readonly Dictionary<Transform, Vector3> Hidden = new Dictionary<Transform, Vector3>();
    private static readonly List<Transform> Parts = new List<Transform>();

    public static void Hide()
    {
        Collect();

        foreach (var part in Parts)
        {
            // The game may not have created an element, or it may have been destroyed.
            if (part == null)
            {
                continue;
            }

            // Only the first scale is kept, because on later calls the element is already at zero.
            if (!Hidden.ContainsKey(part))
            {
                Hidden[part] = part.localScale;
            }

            part.localScale = Vector3.zero;
        }
    }

    public static void Restore()
    {
        foreach (var entry in Hidden)
        {
            if (entry.Key != null)
            {
                entry.Key.localScale = entry.Value;
            }
        }

        // Cleared so the next Hide records fresh scales, including for recreated elements.
        Hidden.Clear();
    }

    /// Elements are looked up again each time rather than cached, because any of them can be
    /// torn down and recreated by the game.
    private static void Collect()
    {
        Parts.Clear();

        var hud = Hud.instance;

        if (hud != null)
        {
            Parts.Add(hud.m_healthPanel);
            Parts.Add(hud.m_staminaBar2Root);
            Parts.Add(hud.m_eitrBarRoot);
            Parts.Add(hud.m_adrenalineBarRoot);
            Parts.Add(hud.m_shipHudRoot != null ? hud.m_shipHudRoot.transform : null);
            Parts.Add(hud.m_mountPanel != null ? hud.m_mountPanel.transform : null);

            if (hud.m_rootObject != null)
            {
                // Includes inactive bars, so a bar that is hidden now stays scaled away if the
                // game shows it later.
                foreach (var hotkeyBar in hud.m_rootObject.GetComponentsInChildren<HotkeyBar>(true))
                {
                    Parts.Add(hotkeyBar.transform);
                }
            }
        }

        if (Minimap.instance != null && Minimap.instance.m_smallRoot != null)
        {
            Parts.Add(Minimap.instance.m_smallRoot.transform);
        }
    }
}
