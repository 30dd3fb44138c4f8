/*
 * A prefix on the game's free fly update. While photo mode is active it calls UpdateCamera and
 * returns false, so the game's own fly code is skipped; otherwise the game's runs.
 */
using BetterCamera.Core;
using BetterCamera.Photo;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Drives photo mode in place of the game's own free fly while photo mode is on.</summary>
[HarmonyPatch(typeof(GameCamera), "UpdateFreeFly")]
[Feature(PhotoMode.Feature)]
internal static class GameCamera_UpdateFreeFly_Patch
{
    [HarmonyPrefix]
    private static bool Prefix(GameCamera __instance, float dt)
    {
        if (!PhotoMode.Active)
        {
            return true;
        }

        PhotoMode.UpdateCamera(__instance, dt);
        return false;
    }
}
