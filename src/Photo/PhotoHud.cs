/*
 * Hides the health, stamina, eitr, adrenaline, ship and mount panels and the small minimap by
 * scaling them to zero. Restore later gives each part the scale remembered in Hidden.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BetterCamera.Photo;

internal static class PhotoHud
{
    private static readonly Dictionary<Transform, Vector3> Hidden = new();
    private static readonly List<Transform> Parts = [];

    // Scales the HUD parts down to zero, remembering the scale each had.
    public static void Hide()
    {
        Collect();
        foreach (Transform part in Parts)
        {
            // Missing ship or mount panels are added as null, so they are skipped here.
            if (part == null) continue;
            // Only the first scale is stored. A second Hide would otherwise record zero and leave
            // the part invisible after Restore.
            if (!Hidden.ContainsKey(part))
                Hidden[part] = part.localScale;
            part.localScale = Vector3.zero;
        }
    }

    public static void Restore()
    {
        foreach (KeyValuePair<Transform, Vector3> entry in Hidden)
            if (entry.Key != null) entry.Key.localScale = entry.Value;
        Hidden.Clear();
    }

    // Gathered on each call rather than once: everything hangs off Hud.instance
    // and Minimap.instance, which can come and go.
    private static void Collect()
    {
        Parts.Clear();
        Hud hud = Hud.instance;
        if (hud != null)
        {
            Parts.Add(hud.m_healthPanel);
            Parts.Add(hud.m_staminaBar2Root);
            Parts.Add(hud.m_eitrBarRoot);
            Parts.Add(hud.m_adrenalineBarRoot);
            Parts.Add(hud.m_shipHudRoot != null ? hud.m_shipHudRoot.transform : null);
            Parts.Add(hud.m_mountPanel != null ? hud.m_mountPanel.transform : null);
        }
        if (Minimap.instance != null && Minimap.instance.m_smallRoot != null)
            Parts.Add(Minimap.instance.m_smallRoot.transform);
    }
}
