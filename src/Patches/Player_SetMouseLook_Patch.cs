/*
 * Clamps the local player's view after Player.SetMouseLook while FirstPersonSettings.Active is
 * true. Pitch is capped at MaxLookDown. When the player is attached or riding, the yaw is also
 * held within SeatedTurnAngle of the body, and the pitch cap can only tighten toward the seated
 * limits. Any clamp refreshes the eye rotation and m_lookDir.
 */
using HarmonyLib;
using BetterCamera.Core;
using BetterCamera.FirstPerson;
using UnityEngine;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.SetMouseLook))]
    [Feature(Feature)]
    internal static class Player_SetMouseLook_Patch
    {
        public const string Feature = "Look-down limit";

        // While seated, the look-down limit blends from the straight-ahead value to the sideways
        // one as the view turns away from the body.
        private const float SidewaysStart = 30f;
        private const float SidewaysEnd = 100f;

        [HarmonyPostfix]
        private static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer || !FirstPersonSettings.Active) return;

            var seated = __instance.IsAttached() || __instance.IsRiding();
            var clamped = false;
            var limit = FirstPersonSettings.MaxLookDown;

            if (seated)
            {
                var body = __instance.transform.rotation.eulerAngles.y;
                var offset = Mathf.DeltaAngle(body, __instance.m_lookYaw.eulerAngles.y);
                var limitYaw = FirstPersonSettings.SeatedTurnAngle;
                if (Mathf.Abs(offset) > limitYaw)
                {
                    // Keeps the side of the turn. With SeatedTurnAngle 90, an offset of -120
                    // becomes -90, and the look yaw is rebuilt as the body yaw minus 90.
                    offset = Mathf.Sign(offset) * limitYaw;
                    __instance.m_lookYaw = Quaternion.Euler(0f, body + offset, 0f);
                    clamped = true;
                }

                // InverseLerp maps an absolute offset of 30..100 onto 0..1, clamped at both ends,
                // and SmoothStep eases it. For example, an offset of 65 gives 0.5, so the limit
                // sits halfway between the two seated values.
                var sideways = Mathf.SmoothStep(0f, 1f,
                    Mathf.InverseLerp(SidewaysStart, SidewaysEnd, Mathf.Abs(offset)));
                limit = Mathf.Min(limit, Mathf.Lerp(
                    FirstPersonSettings.SeatedMaxLookDown, FirstPersonSettings.SeatedMaxLookDownSideways, sideways));
            }

            if (__instance.m_lookPitch > limit)
            {
                __instance.m_lookPitch = limit;
                clamped = true;
            }

            // UpdateEyeRotation runs before m_eye.forward is read, so m_lookDir follows the
            // clamped angles rather than the ones SetMouseLook left.
            if (clamped)
            {
                __instance.UpdateEyeRotation();
                __instance.m_lookDir = __instance.m_eye.forward;
            }
        }
    }
}
