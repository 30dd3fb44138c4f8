using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>
/// Lets the local player's melee attacks take their direction from the mod's melee aim.
/// </summary>
[HarmonyPatch(typeof(Attack), "GetMeleeAttackDir")]
internal static class Attack_GetMeleeAttackDir_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Attack __instance, Transform originJoint, ref Vector3 attackDir)
    {
        // Other characters keep the direction the game chose.
        if (__instance.m_character != null && __instance.m_character == Player.m_localPlayer)
        {
            attackDir = Combat.MeleeAim.Direction(__instance, originJoint, attackDir);
        }
    }
}
