/*
 * Rewrites four Player build methods so that reach is measured with PhotoBuilding.ReachOrigin and
 * PhotoBuilding.Reach instead of the m_eye position and the m_maxPlaceDistance field. Harmony runs
 * the transpiler once for each method listed by TargetMethods. Each m_eye load followed by a
 * position getter becomes a single ReachOrigin call, and each reach-field load becomes a Reach
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using BetterCamera.Core;
using BetterCamera.Photo;

namespace BetterCamera.Patches
{
    [HarmonyPatch]
    [Feature(PhotoBuilding.Feature)]
    internal static class Player_BuildReach_Patch
    {
        private static readonly FieldInfo EyeField = AccessTools.Field(typeof(Character), "m_eye");
        private static readonly FieldInfo ReachField = AccessTools.Field(typeof(Player), "m_maxPlaceDistance");
        private static readonly MethodInfo PositionGetter = AccessTools.PropertyGetter(typeof(UnityEngine.Transform), "position");
        private static readonly MethodInfo OriginMethod = AccessTools.Method(typeof(PhotoBuilding), nameof(PhotoBuilding.ReachOrigin));
        private static readonly MethodInfo ReachMethod = AccessTools.Method(typeof(PhotoBuilding), nameof(PhotoBuilding.Reach));

        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Player), "PieceRayTest");
            yield return AccessTools.Method(typeof(Player), "RemovePiece");
            yield return AccessTools.Method(typeof(Player), "CopyPiece");
            yield return AccessTools.Method(typeof(Player), "UpdateWearNTearHover");
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            var code = instructions.ToList();
            var eyes = 0;
            var ranges = 0;

            for (var i = 0; i < code.Count; i++)
            {
                if (code[i].LoadsField(EyeField) && i + 1 < code.Count && code[i + 1].Calls(PositionGetter))
                {
                    // The field load and the getter collapse into one call. Labels move to the new
                    // instruction so branches that targeted the field load still land here. After
                    // RemoveAt, i+1 holds the instruction that followed the getter.
                    code[i] = new CodeInstruction(OpCodes.Call, OriginMethod).MoveLabelsFrom(code[i]);
                    code.RemoveAt(i + 1);
                    eyes++;
                }
                else if (code[i].LoadsField(ReachField))
                {
                    code[i] = new CodeInstruction(OpCodes.Call, ReachMethod).MoveLabelsFrom(code[i]);
                    ranges++;
                }
            }

            // Both patterns must be found at least once. Throwing makes Harmony fail this patch
            // rather than leave a method that uses only one of the replacements.
            if (eyes == 0 || ranges == 0)
                throw new InvalidOperationException("Player." + original.Name + " no longer measures build reach from the eyes.");

            return code;
        }
    }
}
