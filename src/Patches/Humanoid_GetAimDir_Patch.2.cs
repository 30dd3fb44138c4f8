using BetterCamera.FirstPerson;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>
/// Aims the local player along the crosshair while first person mode is on.
/// </summary>
[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetAimDir))]
internal static class Humanoid_GetAimDir_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Humanoid __instance, Vector3 fromPoint, ref Vector3 __result)
    {
        // Other humanoids, and third person view, keep the game's aim.
        if (__instance is Player player && player == Player.m_localPlayer && FirstPersonSettings.Active)
        {
            __result = CrosshairAim.DirectionFrom(player, fromPoint, __result);
        }
    }
}
