using System.Collections.Generic;
using BetterCamera.Camera;
using HarmonyLib;

namespace BetterCamera.Patches
{
    /// <summary>
    /// Runs after ZInput's own Update, so this frame's button states are already set when the walk
    /// toggle is reset.
    /// </summary>
    [HarmonyPatch(typeof(ZInput), nameof(ZInput.Update))]
    internal static class ZInput_Update_Patch
    {
        private const string ToggleWalk = "ToggleWalk";

        private static readonly AccessTools.FieldRef<ZInput, Dictionary<string, ZInput.ButtonDef>> Buttons =
            AccessTools.FieldRefAccess<ZInput, Dictionary<string, ZInput.ButtonDef>>("m_buttons");

        [HarmonyPostfix]
        private static void Postfix()
        {
            ZInput input = ZInput.instance;
            if (input == null) return;

            // The cycle key was pressed this update, so the walk toggle bound to the same key is swallowed.
            if (!CameraController.CycleKeyDown(Player.m_localPlayer)) return;
            // A missing walk entry or an unpressed button leaves input untouched.
            if (!Buttons(input).TryGetValue(ToggleWalk, out ZInput.ButtonDef button) || !button.Pressed) return;

            button.ResetState();
        }
    }
}
