/*
 * Replaces the game's near clipping while first person is active: the near clip plane is pinned at
 * FirstPersonSettings.NearClip and the game's method is skipped. Without first person or a camera,
 * the game's method runs.
 */
using BetterCamera.Core;
using BetterCamera.FirstPerson;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Holds a close near clip plane in first person, in place of the game's own near clipping.</summary>
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateNearClipping))]
[Feature(Feature)]
internal static class GameCamera_UpdateNearClipping_Patch
{
    public const string Feature = "Close clipping plane";

    [HarmonyPrefix]
    private static bool Prefix(GameCamera __instance)
    {
        if (!FirstPersonSettings.Active || __instance.m_camera == null)
        {
            return true;
        }

        // Written only when it differs from NearClip.
        if (__instance.m_camera.nearClipPlane != FirstPersonSettings.NearClip)
        {
            __instance.m_camera.nearClipPlane = FirstPersonSettings.NearClip;
        }

        return false;
    }
}
