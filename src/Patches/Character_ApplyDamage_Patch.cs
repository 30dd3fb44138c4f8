/*
 * A postfix on damage. Only hits on the local player totalling more than 0.1 are reported, and
 * photo mode keeps them only while active, for UpdateInput to act on.
 */
using BetterCamera.Core;
using BetterCamera.Photo;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Reports damage to the local player to photo mode, which leaves on it when asked to.</summary>
[HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage))]
[Feature(PhotoMode.Feature)]
internal static class Character_ApplyDamage_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Character __instance, HitData hit)
    {
        if (__instance == Player.m_localPlayer && hit.GetTotalDamage() > 0.1f)
        {
            PhotoMode.OnDamaged();
        }
    }
}
