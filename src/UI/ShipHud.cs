/*
 * Moves the ship's sail and rudder indicator to a configured screen point after the game's HUD
 * update. It does so only while the ship HUD is showing and the camera is in first person, or in
 * every view when Always Fixed is on. First person means the game camera isn't free flying and is
 * zoomed in to a distance of zero or less.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace BetterCamera.UI;

// Puts the sail and rudder indicator at a fixed spot on screen while you're in
// first person at the ship, instead of down beside the helm.
internal static class ShipHud
{
    private static ConfigEntry<float> _positionX;
    private static ConfigEntry<float> _positionY;
    private static ConfigEntry<bool> _alwaysFixed;

    public static void BindConfig(ConfigFile config)
    {
        _positionX = config.Bind("Ship Controls", "Fixed Position Across", 0.5f,
            new ConfigDescription("Where across the screen the sail and rudder indicator goes in first person, as a fraction of the screen's width from the left (0.5 is the middle).", new AcceptableValueRange<float>(0f, 1f)));
        _positionY = config.Bind("Ship Controls", "Fixed Position Up", 0.25f,
            new ConfigDescription("Where up the screen the sail and rudder indicator goes in first person, as a fraction of the screen's height from the bottom (0.25 is a quarter of the way up).", new AcceptableValueRange<float>(0f, 1f)));
        _alwaysFixed = config.Bind("Ship Controls", "Always Fixed", false,
            "Keep the sail and rudder indicator at the fixed position in third person too, instead of beside the helm.");
    }

    public static void AfterUpdate(Hud hud)
    {
        if (hud.m_shipControlsRoot == null || !hud.m_shipHudRoot.activeSelf)
            return;
        GameCamera gameCamera = GameCamera.instance;
        // A free-flying camera never counts as first person, even at distance zero.
        bool firstPerson = gameCamera != null && !gameCamera.m_freeFly && gameCamera.m_distance <= 0f;
        if (!firstPerson && !_alwaysFixed.Value)
            return;

        // Position is in pixels from the bottom-left corner. With the defaults 0.5 and 0.25 on a
        // 1920×1080 screen, the indicator lands at (960, 270). Clamp01 keeps out-of-range values
        // on screen.
        hud.m_shipControlsRoot.transform.position = new Vector3(
            Screen.width * Mathf.Clamp01(_positionX.Value),
            Screen.height * Mathf.Clamp01(_positionY.Value),
            0f);
    }
}
