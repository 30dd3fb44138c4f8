using BetterCamera.FirstPerson;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>
/// Pins the near clip plane at 0.05 while first person mode is on, in place of the
/// game's own near clipping.
/// </summary>
[HarmonyPatch(typeof(GameCamera), "UpdateNearClipping")]
internal static class GameCamera_UpdateNearClipping_Patch
{
    [HarmonyPrefix]
    private static bool Prefix(GameCamera __instance)
    {
        if (!FirstPersonSettings.Active || __instance.m_camera == null)
        {
            return true;
        }

        // Writes only when the value differs.
        if (__instance.m_camera.nearClipPlane != 0.05f)
        {
            __instance.m_camera.nearClipPlane = 0.05f;
        }

        // Returning false skips the game's near clipping entirely while first person mode is on.
        return false;
    }
}
