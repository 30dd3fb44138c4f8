/*
 * After each ZInput.Update, resets a pending press of the game's ToggleWalk button when the camera
 * cycle key is down for the local player, so that press isn't also taken as a walk toggle. Buttons
 * are read from ZInput's private m_buttons field through a field reference built once.
 */
using System.Collections.Generic;
using HarmonyLib;
using BetterCamera.Core;
using BetterCamera.Camera;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(ZInput), nameof(ZInput.Update))]
    [Feature("Ship view")]
    internal static class ZInput_Update_Patch
    {
        private const string ToggleWalk = "ToggleWalk";

        private static readonly AccessTools.FieldRef<ZInput, Dictionary<string, ZInput.ButtonDef>> Buttons =
            AccessTools.FieldRefAccess<ZInput, Dictionary<string, ZInput.ButtonDef>>("m_buttons");

        [HarmonyPostfix]
        private static void Postfix()
        {
            var input = ZInput.instance;
            if (input == null || !CameraController.CycleKeyDown(Player.m_localPlayer)) return;

            if (Buttons(input).TryGetValue(ToggleWalk, out var button) && button.Pressed)
                button.ResetState();
        }
    }
}
