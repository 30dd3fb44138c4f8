/*
 * A prefix that runs before the build station range check. PhotoBuilding.StationPoint can rewrite
 * the point by reference, and the game then measures range from that point.
 */
using BetterCamera.Core;
using BetterCamera.Photo;
using HarmonyLib;
using UnityEngine;

namespace BetterCamera.Patches;

/// <summary>Lets photo mode building move the point that build station range is measured from.</summary>
[HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.HaveBuildStationInRange))]
[Feature(PhotoBuilding.Feature)]
internal static class CraftingStation_HaveBuildStationInRange_Patch
{
    [HarmonyPrefix]
    private static void Prefix(ref Vector3 point)
    {
        PhotoBuilding.StationPoint(ref point);
    }
}
