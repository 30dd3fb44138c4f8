/*
 * A postfix on the game's offset eye position. Whenever a local player exists, the result is
 * passed through CameraController.Pivot, and the camera uses whatever that returns.
 */
using BetterCamera.Camera;
using BetterCamera.Core;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>Moves the camera's pivot for the local player.</summary>
[HarmonyPatch(typeof(GameCamera), "GetOffsetedEyePos")]
[Feature("Ship view")]
internal static class GameCamera_GetOffsetedEyePos_Patch
{
    [HarmonyPostfix]
    private static void Postfix(ref Vector3 __result)
    {
        Player? player = Player.m_localPlayer;
        if (player != null)
        {
            __result = CameraController.Pivot(player, __result);
        }
    }
}
