/*
 * A prefix on equipping. When PhotoBuilding.BlocksEquip says so for this humanoid and item, the
 * game's EquipItem is skipped and reports false to its caller; otherwise it runs as usual.
 */
using BetterCamera.Core;
using BetterCamera.Photo;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Equips nothing when a build tool is asked for while building is off.</summary>
[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
[Feature(PhotoBuilding.BlockFeature)]
internal static class Humanoid_EquipItem_Patch
{
    private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, ref bool __result)
    {
        if (PhotoBuilding.BlocksEquip(__instance, item))
        {
            __result = false;
            return false;
        }

        return true;
    }
}
