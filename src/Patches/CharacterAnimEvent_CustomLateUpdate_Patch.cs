/*
 * Runs after the animation event component's late update, so the lean MeleeLean applies to the
 * local player is written over the pose values the animation set. Other characters are left alone.
 */
using BetterCamera.Combat;
using BetterCamera.Core;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Leans the local player toward what the aim hits, over the values the animation just wrote.</summary>
[HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.CustomLateUpdate))]
[Feature("Melee aim with view")]
internal static class CharacterAnimEvent_CustomLateUpdate_Patch
{
    [HarmonyPostfix]
    private static void Postfix(CharacterAnimEvent __instance, float deltaTime)
    {
        if (__instance.m_character is Player player && player == Player.m_localPlayer)
        {
            MeleeLean.Apply(player, deltaTime);
        }
    }
}
