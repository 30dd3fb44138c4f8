using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>
/// In photo mode, the game's screenshot only runs when F11 was pressed this frame.
/// </summary>
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.ScreenShot))]
internal static class GameCamera_ScreenShot_Patch
{
    [HarmonyPrefix]
    private static bool Prefix()
    {
        // Returning false skips the game's screenshot. Outside photo mode it always runs.
        return !Photo.PhotoMode.Active || ZInput.GetKeyDown(KeyCode.F11, true);
    }
}
