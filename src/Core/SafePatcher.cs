using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace BetterCamera.Core
{
    /// <summary>
    /// Applies the plug-in's Harmony patch classes one at a time, so a patch that fails is logged
    /// and the others still apply. Binds a mod-wide switch and one switch per feature name, and
    /// leaves every class of a switched-off feature unpatched.
    /// </summary>
    internal static class SafePatcher
    {
        private static ConfigEntry<bool>? _modEnabled;
        private static readonly Dictionary<string, ConfigEntry<bool>> Features = new Dictionary<string, ConfigEntry<bool>>();

        /// <summary>True until the mod-wide setting is bound and switched off.</summary>
        public static bool ModEnabled => _modEnabled == null || _modEnabled.Value;

        /// <summary>Whether the mod and the named feature are on; a name with no setting counts as on.</summary>
        public static bool IsOn(string feature) =>
            ModEnabled && (!Features.TryGetValue(feature, out var entry) || entry.Value);

        public static void PatchAll(Harmony harmony, ConfigFile config, ManualLogSource logger)
        {
            _modEnabled = config.Bind("General", "Enabled", true,
                "Turns the whole mod on or off. Takes effect on the next start.");
            Features.Clear();

            var patches = Assembly.GetExecutingAssembly().GetTypes()
                .Where(type => type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                .Select(type => (type, feature: type.GetCustomAttribute<FeatureAttribute>()))
                .ToList();

            foreach (var (_, feature) in patches)
            {
                if (feature != null && !Features.ContainsKey(feature.Name))
                {
                    Features[feature.Name] = config.Bind("Features", feature.Name, true,
                        "Turns the \"" + feature.Name + "\" feature on or off. Its patches apply on the next start.");
                }
            }

            if (!ModEnabled)
            {
                logger.LogInfo("The mod is switched off; nothing is patched.");
                return;
            }

            foreach (var (type, feature) in patches)
            {
                if (feature != null && !IsOn(feature.Name))
                    continue;

                try
                {
                    harmony.CreateClassProcessor(type).Patch();
                }
                catch (Exception e)
                {
                    logger.LogWarning("Patch " + type.Name + " failed and is skipped: " + e.Message);
                }
            }
        }
    }
}
