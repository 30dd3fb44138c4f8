using BetterCamera.FirstPerson;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

[HarmonyPatch(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel))]
internal static class ZInput_GetMouseScrollWheel_Patch
{
    /// <summary>
    /// Consumes the scroll while the camera uses it for the field of view.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(ref float __result)
    {
        // Every caller of GetMouseScrollWheel, this mod's included, reads 0 while this holds.
        if (__result != 0.0f && Camera.CameraController.FovScrollActive(Player.m_localPlayer))
        {
            __result = 0.0f;
        }
    }
}
