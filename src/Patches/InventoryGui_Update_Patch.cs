/*
 * After each InventoryGui.Update, hands the inventory screen to PhotoMode.UpdateInventory. The
 * patch adds no logic of its own.
 */
using HarmonyLib;
using BetterCamera.Core;
using BetterCamera.Photo;

namespace BetterCamera.Patches
{
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    [Feature(PhotoMode.Feature)]
    internal static class InventoryGui_Update_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(InventoryGui __instance) => PhotoMode.UpdateInventory(__instance);
    }
}
