using HarmonyLib;
using TMPro;

namespace BetterCamera.Patches;

/// <summary>
/// In photo mode, clears the hover text, dims the crosshair and hides the piece
/// health bar. Postfix, so the game's own update can't undo it.
/// </summary>
[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateCrosshair))]
internal static class Hud_UpdateCrosshair_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Hud __instance)
    {
        if (!Photo.PhotoMode.Active)
        {
            return;
        }

        // Reapplied on every crosshair update, after the game's own code has set these values.
        __instance.m_hoverName.text = "";
        __instance.m_crosshair.color = Hud.s_whiteHalfAlpha;
        __instance.m_pieceHealthRoot.gameObject.SetActive(false);
    }
}
