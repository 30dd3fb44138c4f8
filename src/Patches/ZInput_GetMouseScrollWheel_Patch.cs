/*
 * Zeroes the wheel value from ZInput.GetMouseScrollWheel while CameraController's field-of-view
 * scroll or PhotoMode's speed scroll is active, so the game doesn't also zoom. A zero reading
 * returns before either check.
 */
using HarmonyLib;
using BetterCamera.Core;
using BetterCamera.Camera;
using BetterCamera.Photo;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel))]
    [Feature(Feature)]
    internal static class ZInput_GetMouseScrollWheel_Patch
    {
        public const string Feature = "Alt+scroll doesn't zoom";

        [HarmonyPostfix]
        private static void Postfix(ref float __result)
        {
            if (__result == 0) return;

            if (CameraController.FovScrollActive(Player.m_localPlayer) || PhotoMode.SpeedScrollActive())
                __result = 0f;
        }
    }
}
