/*
 * Reports hits on the local player totalling over 0.1 damage to photo mode, which may end it at
 * the next input check.
 */
using HarmonyLib;

namespace BetterCamera.Patches;

[HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage))]
internal static class Character_ApplyDamage_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Character __instance, HitData hit)
    {
        if (__instance == Player.m_localPlayer && hit.GetTotalDamage() > 0.1f)
        {
            Photo.PhotoMode.OnDamaged();
        }
    }
}
