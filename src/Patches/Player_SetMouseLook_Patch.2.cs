using BetterCamera.FirstPerson;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>
/// Limits the look in first person mode: how far down the view can pitch, and while
/// seated or riding, how far it can turn from the body. Looking down while seated is
/// limited further the more the view turns sideways.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.SetMouseLook))]
internal static class Player_SetMouseLook_Patch
{
    /// <summary>
    /// Between 30 and 100 degrees of yaw from the body, the seated look-down limit moves from the
    /// forward value to the sideways value, eased.
    /// </summary>
    private const float SidewaysStart = 30f;
    private const float SidewaysEnd = 100f;

    [HarmonyPostfix]
    private static void Postfix(Player __instance)
    {
        if (__instance != Player.m_localPlayer || !FirstPersonSettings.Active)
        {
            return;
        }

        // Riding counts as seated.
        bool attached = __instance.IsAttached() || __instance.IsRiding();
        bool changed = false;
        float maxLookDown = FirstPersonSettings.MaxLookDown;

        if (attached)
        {
            float yaw = __instance.transform.rotation.eulerAngles.y;
            // Signed, from -180 to 180, so left and right turns are limited alike.
            float offset = Mathf.DeltaAngle(yaw, __instance.m_lookYaw.eulerAngles.y);
            float limit = FirstPersonSettings.SeatedTurnAngle;

            if (Mathf.Abs(offset) > limit)
            {
                offset = Mathf.Sign(offset) * limit;
                // Rebuilt from the body's yaw alone.
                __instance.m_lookYaw = Quaternion.Euler(0.0f, yaw + offset, 0.0f);
                changed = true;
            }

            // An offset of 65 gives 0.5 from InverseLerp and 0.5 from SmoothStep, so the limit
            // sits halfway between the two values.
            float towards = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(SidewaysStart, SidewaysEnd, Mathf.Abs(offset)));
            // Min keeps the standing limit when it is the tighter one.
            maxLookDown = Mathf.Min(maxLookDown, Mathf.Lerp(
                FirstPersonSettings.SeatedMaxLookDown,
                FirstPersonSettings.SeatedMaxLookDownSideways,
                towards));
        }

        // Positive pitch looks down, so only the downward side is limited.
        if (__instance.m_lookPitch > maxLookDown)
        {
            __instance.m_lookPitch = maxLookDown;
            changed = true;
        }

        if (changed)
        {
            // The eye and look direction are recomputed only after a clamp, so they match the new
            // angles.
            __instance.UpdateEyeRotation();
            __instance.m_lookDir = __instance.m_eye.forward;
        }
    }
}
