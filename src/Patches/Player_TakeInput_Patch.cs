/*
 * Brackets Player.TakeInput with PhotoBuilding calls. The prefix's bool travels in __state to
 * AfterTakeInput, which the finalizer runs even when TakeInput throws.
 */
using HarmonyLib;
using BetterCamera.Core;
using BetterCamera.Photo;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.TakeInput))]
    [Feature(PhotoBuilding.Feature)]
    internal static class Player_TakeInput_Patch
    {
        [HarmonyPrefix]
        private static void Prefix(Player __instance, out bool __state) => __state = PhotoBuilding.BeforeTakeInput(__instance);

        [HarmonyFinalizer]
        private static void Finalizer(bool __state) => PhotoBuilding.AfterTakeInput(__state);
    }
}
