using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.CollideRay2))]
internal static class GameCamera_CollideRay2_Patch
{
    /// <summary>
    /// Collides from the offset pivot while on a vehicle, so clipping corrects in
    /// the framed view too.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(ref Vector3 eyePos, Vector3 offsetedEyePos)
    {
        // Only the ray's start point changes. Outside the vehicle view, the game's own start point
        // is used.
        if (Camera.CameraController.UsesVehicleView)
        {
            eyePos = offsetedEyePos;
        }
    }
}
