/*
 * A postfix on the game's chat world text update, so FirstPersonChat.Place runs after the game has
 * placed the texts.
 */
using BetterCamera.Camera;
using BetterCamera.Core;
using HarmonyLib;

namespace BetterCamera.Patches;

/// <summary>Places the local player's own chat at the top of the screen in first person.</summary>
[HarmonyPatch(typeof(Chat), "UpdateWorldTexts")]
[Feature("Own chat at top in first person")]
internal static class Chat_UpdateWorldTexts_Patch
{
    /// <summary>
    /// Applied as a postfix by its name, without an attribute.
    /// </summary>
    private static void Postfix(Chat __instance)
    {
        FirstPersonChat.Place(__instance);
    }
}
