/*
 * A postfix that hands the HUD to ShipHud.AfterUpdate once the game's ship HUD update has run, so
 * ShipHud's changes land on top of the game's.
 */
using BetterCamera.Core;
using BetterCamera.UI;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Holds the ship's sail and rudder indicator at a fixed spot on screen in first person.</summary>
[HarmonyPatch(typeof(Hud), "UpdateShipHud")]
[Feature(Feature)]
internal static class Hud_UpdateShipHud_Patch
{
    public const string Feature = "Ship HUD in first person";

    [HarmonyPostfix]
    private static void Postfix(Hud __instance)
    {
        ShipHud.AfterUpdate(__instance);
    }
}
