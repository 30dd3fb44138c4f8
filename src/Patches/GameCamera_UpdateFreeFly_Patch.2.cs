using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>
/// Replaces the game's own free fly entirely while photo mode is on.
/// </summary>
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateFreeFly))]
internal static class GameCamera_UpdateFreeFly_Patch
{
    [HarmonyPrefix]
    private static bool Prefix(GameCamera __instance, float dt)
    {
        // Outside photo mode the game's own free fly runs unchanged.
        if (!Photo.PhotoMode.Active)
        {
            return true;
        }

        Photo.PhotoMode.UpdateCamera(__instance, dt);
        // Returning false skips the game's free fly for this frame.
        return false;
    }
}
