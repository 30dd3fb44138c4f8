/*
 * A prefix that decides whether the game's ScreenShot runs at all. In photo mode it returns false,
 * skipping the game's method, on every call except those in a frame where F11 went down.
 */
using BetterCamera.Core;
using BetterCamera.Photo;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>In photo mode, runs the game's own screenshot only when F11 is pressed.</summary>
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.ScreenShot))]
[Feature(PhotoMode.Feature)]
internal static class GameCamera_ScreenShot_Patch
{
    [HarmonyPrefix]
    private static bool Prefix()
    {
        // Without photo mode the game's own ScreenShot, same as always.
        return !PhotoMode.Active || ZInput.GetKeyDown(KeyCode.F11);
    }
}
