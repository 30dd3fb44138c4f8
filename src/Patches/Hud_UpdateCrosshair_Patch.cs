/*
 * A postfix on the crosshair update. In photo mode, unless building, it overwrites what the game
 * just set: the hover text is cleared, the crosshair is drawn in the game's half-alpha white, and
 * the piece health bar is turned off.
 */
using BetterCamera.Core;
using BetterCamera.Photo;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Hides the hover name and the piece health bar and dims the crosshair while photo mode runs, for picture-taking.</summary>
[HarmonyPatch(typeof(Hud), "UpdateCrosshair")]
[Feature(PhotoMode.Feature)]
internal static class Hud_UpdateCrosshair_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Hud __instance)
    {
        if (!PhotoMode.Active || PhotoBuilding.IsActive())
        {
            return;
        }

        // The hover name, the crosshair and the health bar under it.
        __instance.m_hoverName.text = "";
        __instance.m_crosshair.color = Hud.s_whiteHalfAlpha;
        __instance.m_pieceHealthRoot.gameObject.SetActive(false);
    }
}
