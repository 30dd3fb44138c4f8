using BetterCamera.FirstPerson;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>
/// In first person mode, turns the body with the camera while moving, or once the
/// view has turned further than the configured angle from the body.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.AlwaysRotateCamera))]
internal static class Player_AlwaysRotateCamera_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Player __instance, ref bool __result)
    {
        // If the game already turns the body, or the player is seated or is not the local player,
        // the game's answer stands.
        if (__result
            || __instance != Player.m_localPlayer
            || !FirstPersonSettings.Active
            || __instance.IsAttached())
        {
            return;
        }

        // Any movement input above 0.1 turns the body with the view.
        if (__instance.m_moveDir.magnitude > 0.1f)
        {
            __result = true;
            return;
        }

        Vector3 lookForward = __instance.GetLookYaw() * Vector3.forward;
        // While standing still, the body turns only once the view passes TurnAngle.
        __result = Vector3.Angle(lookForward, __instance.transform.forward) > FirstPersonSettings.TurnAngle;
    }
}
