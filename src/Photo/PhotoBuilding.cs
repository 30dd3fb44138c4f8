/*
 * Decides when the local player may build from the photo mode camera, and points build input and
 * placement at that camera. BeforeTakeInput switches the camera's free fly off for the player's
 * input step, and AfterTakeInput, given its result, switches it back on. ReachOrigin, Reach and
 * StationPoint measure from the camera and use the configured reach. When building is off,
 * BlocksEquip and PutAwayBlockedTool keep build tools out of the player's hand. Both admin-only
 * settings are read afresh on each call.
 */
using BepInEx.Configuration;
using BetterCamera.Core;
using UnityEngine;

namespace BetterCamera.Photo;

internal static class PhotoBuilding
{
    /// <summary>
    /// Names that SafePatcher.IsOn is asked about, so each behaviour can be switched on or off by
    /// that exact string.
    /// </summary>
    public const string Feature = "Building in photo mode";
    public const string BlockFeature = "No build tools when building is off";
    private static ConfigEntry<bool> _allowed;
    private static ConfigEntry<float> _reach;

    public static void BindConfig(ConfigFile config)
    {
        _allowed = config.Bind("Photo Mode", "Allow Building", true,
            new ConfigDescription("Lets players use a hammer or other build tool from the photo mode camera. Server admins can turn it off for everyone. (Synced with server)",
                null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
        // Accepted range is 2 to 30 metres, default 16.
        _reach = config.Bind("Photo Mode", "Build Reach", 16f,
            new ConfigDescription(
                "While using a hammer or other build tool in photo mode, how far from the camera you can build, in metres (vanilla reach from your character is 5). (Synced with server)",
                new AcceptableValueRange<float>(2f, 30f),
                new ConfigurationManagerAttributes { IsAdminOnly = true }));
    }

    // The local player is in photo mode, building is allowed and a build tool is in use.
    public static bool IsActive(Player player) =>
        player != null && player == Player.m_localPlayer && PhotoMode.Active
        && SafePatcher.IsOn(Feature) && _allowed.Value && player.InPlaceMode();

    /// <summary>
    /// Shorthand for the local player, as used where no player is at hand.
    /// </summary>
    public static bool IsActive() => IsActive(Player.m_localPlayer);

    // Frame of the last input step that ran while building in photo mode;
    // -1 until the first one.
    public static int InputFrame { get; private set; } = -1;

    // Whether this character may hold no build tools at all: it's photo mode,
    // building is switched off and "No build tools when building is off" is
    // switched on. Only the local player has a photo mode, so anyone else is
    // never blocked.
    private static bool ToolsBlocked(Humanoid character) =>
        character != null && character == Player.m_localPlayer
        && PhotoMode.Active && !_allowed.Value
        && SafePatcher.IsOn(BlockFeature);

    /// <summary>
    /// Any item whose shared data lists build pieces counts as a build tool. A null item or null
    /// shared data gives false.
    /// </summary>
    private static bool IsBuildTool(ItemDrop.ItemData item) =>
        item?.m_shared?.m_buildPieces != null;

    // Whether the character is refused this item. Hammers, cultivators, hoes and
    // every other build tool fail and warn when they're blocked.
    public static bool BlocksEquip(Humanoid character, ItemDrop.ItemData item)
    {
        // True refuses the equip. Any other item, or a player who isn't blocked, gets false with
        // no message.
        if (!ToolsBlocked(character) || !IsBuildTool(item))
            return false;
        character.Message(MessageHud.MessageType.Center, "$bettercamera_photo_build_off");
        return true;
    }

    // Put away a build tool in the right hand while build tools are blocked.
    public static void PutAwayBlockedTool(Player player)
    {
        ItemDrop.ItemData item = player.GetRightItem();
        if (!ToolsBlocked(player) || !IsBuildTool(item))
            return;
        player.UnequipItem(item, true);
        player.Message(MessageHud.MessageType.Center, "$bettercamera_photo_build_off");
    }

    // Free fly is switched off for the player's input step while building in
    // photo mode, and back on once it is done.
    public static bool FreeFlySuspended { get; private set; }

    /// <summary>
    /// Returns whether it switched free fly off. That result must be passed to AfterTakeInput so
    /// that only a step which did the switch turns free fly back on. InputFrame is stamped with the
    /// current frame.
    /// </summary>
    public static bool BeforeTakeInput(Player player)
    {
        if (!IsActive(player))
            return false;
        FreeFlySuspended = true;
        GameCamera.instance.m_freeFly = false;
        InputFrame = Time.frameCount;
        return true;
    }

    public static void AfterTakeInput(bool switchedOff)
    {
        if (!switchedOff)
            return;
        FreeFlySuspended = false;
        // The flag is cleared either way; free fly is put back only if the camera still exists.
        if (GameCamera.instance != null)
            GameCamera.instance.m_freeFly = true;
    }

    // While building in photo mode, reach is measured from the camera instead
    // of the eye.
    public static Vector3 ReachOrigin(Player player) =>
        IsActive(player) ? GameCamera.instance.transform.position : player.m_eye.position;

    // While building in photo mode, the configured reach replaces the player's own.
    public static float Reach(Player player) =>
        IsActive(player) ? _reach.Value : player.m_maxPlaceDistance;

    // A point at the character's position is moved to the camera while
    // building in photo mode.
    public static void StationPoint(ref Vector3 point)
    {
        Player player = Player.m_localPlayer;
        // Exact equality means only a point handed in unchanged from the character's position is
        // moved. A point one metre away from it stays where it is.
        if (player != null && point == player.transform.position && IsActive(player))
            point = GameCamera.instance.transform.position;
    }
}
