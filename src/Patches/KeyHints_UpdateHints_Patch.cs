/*
 * After KeyHints.UpdateHints runs, passes the KeyHints instance to PhotoKeyHints.AfterUpdateHints,
 * so that call sees the hints the game has just set.
 */
using HarmonyLib;
using BetterCamera.Core;
using BetterCamera.Photo;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
    [Feature(PhotoMode.Feature)]
    internal static class KeyHints_UpdateHints_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(KeyHints __instance) => PhotoKeyHints.AfterUpdateHints(__instance);
    }
}
