/*
 * A prefix on the camera's collision ray. While the vehicle view is used, the ray starts from the
 * offset eye position instead of the plain eye; otherwise the game's argument stands.
 */
using BetterCamera.Camera;
using BetterCamera.Core;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>Starts the camera's collision ray at the offset eye position while the vehicle view is used.</summary>
[HarmonyPatch(typeof(GameCamera), "CollideRay2")]
[Feature("Ship view")]
internal static class GameCamera_CollideRay2_Patch
{
    [HarmonyPrefix]
    private static void Prefix(ref Vector3 eyePos, Vector3 offsetedEyePos)
    {
        if (CameraController.UsesVehicleView)
        {
            eyePos = offsetedEyePos;
        }
    }
}
