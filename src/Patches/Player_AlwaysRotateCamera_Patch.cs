/*
 * Widens the game's AlwaysRotateCamera answer for the local player in first person. The answer
 * becomes true while the player moves, or when the look yaw has drifted more than
 * FirstPersonSettings.TurnAngle from the body's facing.
 */
using HarmonyLib;
using BetterCamera.Core;
using BetterCamera.FirstPerson;
using UnityEngine;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.AlwaysRotateCamera))]
    [Feature(Feature)]
    internal static class Player_AlwaysRotateCamera_Patch
    {
        public const string Feature = "Body turns with view";

        [HarmonyPostfix]
        private static void Postfix(Player __instance, ref bool __result)
        {
            // A true result from the game is kept, and attached players are left to the game.
            if (__result || __instance != Player.m_localPlayer || !FirstPersonSettings.Active || __instance.IsAttached()) return;

            if (__instance.m_moveDir.magnitude > 0.1f)
            {
                __result = true;
                return;
            }

            var look = __instance.GetLookYaw() * Vector3.forward;
            // Example: with TurnAngle 45, a look 50 degrees off the body's forward returns true,
            // and one 30 degrees off keeps false.
            __result = Vector3.Angle(look, __instance.transform.forward) > FirstPersonSettings.TurnAngle;
        }
    }
}
