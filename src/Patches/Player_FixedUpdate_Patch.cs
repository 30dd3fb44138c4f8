/*
 * After each Player.FixedUpdate, sets the local player visible again while
 * FirstPersonSettings.Active is true, so the body keeps rendering in first person.
 */
using HarmonyLib;
using BetterCamera.FirstPerson;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.FixedUpdate))]
    internal static class Player_FixedUpdate_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance)
        {
            if (__instance == Player.m_localPlayer && FirstPersonSettings.Active) __instance.SetVisible(true);
        }
    }
}
