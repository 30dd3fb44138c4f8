/*
 * A postfix that hands the HUD to ShipHud.AfterUpdate once the game's ship HUD update has run, so
 * ShipHud's changes land on top of the game's.
 */
using BetterCamera.UI;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Keeps the ship compass and its panel visible in first-person.</summary>
[HarmonyPatch(typeof(Hud), "UpdateShipHud")]
[BetterCamera.Core.Feature(Feature)]
internal static class Hud_UpdateShipHud_Patch
{
    public const string Feature = "Ship HUD in first person";

    [HarmonyPostfix]
    private static void Postfix(Hud __instance)
    {
        ShipHud.AfterUpdate(__instance);
    }
}
