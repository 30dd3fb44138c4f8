using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>
/// Lets the camera controller move the offset eye position the game's camera works from.
/// </summary>
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.GetOffsetedEyePos))]
internal static class GameCamera_GetOffsetedEyePos_Patch
{
    [HarmonyPostfix]
    private static void Postfix(ref Vector3 __result)
    {
        Player player = Player.m_localPlayer;
        // With no local player, the game's offset eye position is left as it is.
        if (player != null)
        {
            __result = Camera.CameraController.Pivot(player, __result);
        }
    }
}
