using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>
/// Runs after the game's ship hud update. Postfix, so it never has to chase the
/// game's call order.
/// </summary>
[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateShipHud))]
internal static class Hud_UpdateShipHud_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Hud __instance)
    {
        // Runs on every call, in or out of photo mode.
        UI.ShipHud.AfterUpdate(__instance);
    }
}
