using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>
/// Puts the photo mode bindings onto the stock hint grid. Postfix, so the game has
/// already filled it.
/// </summary>
[HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
internal static class KeyHints_UpdateHints_Patch
{
    [HarmonyPostfix]
    private static void Postfix(KeyHints __instance)
    {
        // Called after every hint refresh, in or out of photo mode.
        Photo.PhotoKeyHints.AfterUpdateHints(__instance);
    }
}
