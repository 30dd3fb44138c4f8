/*
 * A Harmony postfix on the game's melee direction. For the local player only, it replaces the
 * direction the game computed with the one MeleeAim derives from the attack, its origin joint and
 * that direction; every other character keeps the game's direction.
 */
using BetterCamera.Combat;
using BetterCamera.Core;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>
/// Points the local player's melee attack direction where the view aims.
/// </summary>
[HarmonyPatch(typeof(Attack), nameof(Attack.GetMeleeAttackDir))]
[Feature("Melee aim with view")]
internal static class Attack_GetMeleeAttackDir_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Attack __instance, Transform originJoint, ref Vector3 attackDir)
    {
        if (__instance.m_character != null && __instance.m_character == Player.m_localPlayer)
        {
            attackDir = MeleeAim.Direction(__instance, originJoint, attackDir);
        }
    }
}
