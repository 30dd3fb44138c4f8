using BetterCamera.FirstPerson;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>
/// Keeps the local character model visible after the game's update while first
/// person mode is active.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.FixedUpdate))]
internal static class Player_FixedUpdate_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Player __instance)
    {
        if (__instance == Player.m_localPlayer && FirstPersonSettings.Active)
        {
            // Set after the game's FixedUpdate, so it overrides whatever visibility that update
            // chose.
            __instance.SetVisible(true);
        }
    }
}
