using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>
/// Applies the melee lean to the local player after the animation event's late update.
/// </summary>
[HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.CustomLateUpdate))]
internal static class CharacterAnimEvent_CustomLateUpdate_Patch
{
    [HarmonyPostfix]
    private static void Postfix(CharacterAnimEvent __instance, float deltaTime)
    {
        // Only for the local player. The game's animation late update has already run.
        if (__instance.m_character is Player player && player == Player.m_localPlayer)
        {
            Combat.MeleeLean.Apply(player, deltaTime);
        }
    }
}
