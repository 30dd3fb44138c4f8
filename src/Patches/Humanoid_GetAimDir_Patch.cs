/*
 * Redirects the local player's aim toward what the crosshair points at. It works on the result of
 * Humanoid.GetAimDir and only acts while FirstPersonSettings.Active is true, so other characters
 * keep the game's direction.
 */
using HarmonyLib;
using BetterCamera.Core;
using BetterCamera.FirstPerson;
using UnityEngine;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetAimDir))]
    [Feature(Feature)]
    internal static class Humanoid_GetAimDir_Patch
    {
        public const string Feature = "Ranged aim to crosshair";

        [HarmonyPostfix]
        private static void Postfix(Humanoid __instance, Vector3 fromPoint, ref Vector3 __result)
        {
            if (__instance is Player player && player == Player.m_localPlayer && FirstPersonSettings.Active)
            {
                // The game's own direction is passed in as the fallback, for when no target can be
                // used.
                __result = CrosshairAim.DirectionFrom(player, fromPoint, __result);
            }
        }
    }
}
