/*
 * Wraps the game's camera update: BeforeUpdate sees the camera before the game's code, and
 * AfterUpdate sees it, with the frame's time step, after that code.
 */
using BetterCamera.Camera;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Runs the camera controller before and after the game's camera update.</summary>
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateCamera))]
internal static class GameCamera_UpdateCamera_Patch
{
    [HarmonyPrefix]
    private static void Prefix(GameCamera __instance)
    {
        CameraController.BeforeUpdate(__instance);
    }

    [HarmonyPostfix]
    private static void Postfix(GameCamera __instance, float dt)
    {
        CameraController.AfterUpdate(__instance, dt);
    }
}
