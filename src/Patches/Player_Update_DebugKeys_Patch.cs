/*
 * Around Player.Update, Player.m_debugMode is switched off while the local player holds a
 * KeyBinding combo, so debug keys don't fire with it.
 */
using HarmonyLib;
using BetterCamera.Core;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    [Feature(Feature)]
    internal static class Player_Update_DebugKeys_Patch
    {
        public const string Feature = "Combos skip debug keys";

        private static void Prefix(Player __instance, out bool __state)
        {
            __state = Player.m_debugMode
                && __instance == Player.m_localPlayer
                && KeyBinding.AnyComboDown();
            if (__state) Player.m_debugMode = false;
        }

        /// <summary>
        /// A finalizer runs even if Update throws, so debug mode is restored whenever the prefix
        /// cleared it.
        /// </summary>
        private static void Finalizer(bool __state)
        {
            if (__state) Player.m_debugMode = true;
        }
    }
}
