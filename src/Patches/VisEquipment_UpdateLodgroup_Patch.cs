using BetterCamera.FirstPerson;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>
/// Keeps the first person body in step with the character's gear.
/// </summary>
[HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.UpdateLodgroup))]
internal static class VisEquipment_UpdateLodgroup_Patch
{
    [HarmonyPostfix]
    private static void Postfix(VisEquipment __instance)
    {
        // Called for every VisEquipment, not only the local player's.
        FirstPersonBody.GearChanged(__instance);
    }
}
