/*
 * Brackets every game camera update with the camera controller: its before step runs first, and
 * its after step, given the frame's dt, runs last.
 */
using HarmonyLib;

namespace BetterCamera.Patches;

[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateCamera))]
internal static class GameCamera_UpdateCamera_Patch
{
    [HarmonyPrefix]
    private static void Prefix(GameCamera __instance)
    {
        Camera.CameraController.BeforeUpdate(__instance);
    }

    [HarmonyPostfix]
    private static void Postfix(GameCamera __instance, float dt)
    {
        Camera.CameraController.AfterUpdate(__instance, dt);
    }
}
