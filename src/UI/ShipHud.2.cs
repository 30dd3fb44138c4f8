using BepInEx.Configuration;

namespace BetterCamera.UI;

/// Keeps the sail and rudder indicator at a fixed place on the screen in first person, or
/// always if configured, instead of beside the helm.
internal static class ShipHud
{
    /// <summary>
    /// These are set only by BindConfig, which has to run before AfterUpdate reads them.
    /// </summary>
    private static ConfigEntry<float> _positionX = null!;
    private static ConfigEntry<float> _positionY = null!;
    private static ConfigEntry<bool> _alwaysFixed = null!;

    public static void BindConfig(ConfigFile config)
    {
        _positionX = config.Bind("Ship Controls", "Fixed Position Across", 0.5f,
            new ConfigDescription(
                "Where across the screen the sail and rudder indicator goes in first person, " +
                "as a fraction of the screen's width from the left (0.5 is the middle).",
                new AcceptableValueRange<float>(0f, 1f)));

        _positionY = config.Bind("Ship Controls", "Fixed Position Up", 0.25f,
            new ConfigDescription(
                "Where up the screen the sail and rudder indicator goes in first person, as a " +
                "fraction of the screen's height from the bottom (0.25 is a quarter of the way " +
                "up).",
                new AcceptableValueRange<float>(0f, 1f)));

        _alwaysFixed = config.Bind("Ship Controls", "Always Fixed", false,
            "Keep the sail and rudder indicator at the fixed position in third person too, " +
            "instead of beside the helm.");
    }

    public static void AfterUpdate(Hud hud)
    {
        // Placed after every HUD update, since the game positions the indicator itself each
        // frame while it is shown.
        if (hud.m_shipControlsRoot == null || !hud.m_shipHudRoot.activeSelf)
        {
            // Nothing to place while the ship HUD is hidden.
            return;
        }

        var gameCamera = GameCamera.instance;

        // Only in first person. Free fly has a distance of zero too, but is not first person.
        var firstPerson = gameCamera != null && !gameCamera.m_freeFly && gameCamera.m_distance <= 0f;

        // In third person the game's own placement beside the helm is kept unless Always Fixed is
        // on.
        if (!firstPerson && !_alwaysFixed.Value)
        {
            return;
        }

        // Pixels from the bottom left of the screen. With the defaults on 1920x1080 this is (960,
        // 270). Clamp01 keeps the indicator on screen whatever value is stored.
        hud.m_shipControlsRoot.transform.position = new UnityEngine.Vector3(
            UnityEngine.Screen.width * UnityEngine.Mathf.Clamp01(_positionX.Value),
            UnityEngine.Screen.height * UnityEngine.Mathf.Clamp01(_positionY.Value),
            0f);
    }
}
