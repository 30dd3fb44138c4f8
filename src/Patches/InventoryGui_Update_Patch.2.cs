using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>
/// Handles opening and closing the inventory while photo mode is on. Postfix, so
/// the game's own update has run first.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
internal static class InventoryGui_Update_Patch
{
    [HarmonyPostfix]
    private static void Postfix(InventoryGui __instance)
    {
        // Runs every frame. UpdateInventory itself returns early outside photo mode.
        Photo.PhotoMode.UpdateInventory(__instance);
    }
}
