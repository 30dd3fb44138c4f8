// Stand-in for Jotunn, the modding library the plug-in depends on: its GUID, the network
// compatibility attribute, a logger, custom key buttons registered with the game's input, and
// localizations whose JSON token files are really parsed and looked up.
using System;
using System.Collections.Generic;
using System.Text.Json;
using BepInEx.Configuration;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    public static class Logger
    {
        private static readonly BepInEx.Logging.ManualLogSource Source = new BepInEx.Logging.ManualLogSource("Jotunn");
        public static void LogInfo(object data) => Source.LogInfo(data);
        public static void LogWarning(object data) => Source.LogWarning(data);
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel enforce, VersionStrictness strictness) { EnforceModOnClients = enforce; VersionStrictness = strictness; }
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness VersionStrictness { get; }
    }
}

namespace Jotunn.Configs
{
    public class ButtonConfig
    {
        public string Name { get; set; }
        public ConfigEntry<KeyCode> Config { get; set; }
    }
}

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        internal readonly Dictionary<string, Dictionary<string, string>> Languages = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Adds the tokens of a JSON object of token to text.</summary>
        public void AddJsonFile(string language, string fileContent)
        {
            if (!Languages.TryGetValue(language, out var tokens)) Languages[language] = tokens = new Dictionary<string, string>();
            foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(fileContent))
                tokens[pair.Key.TrimStart('$')] = pair.Value;
        }

        public bool TryTranslate(string language, string token, out string text)
        {
            text = null;
            return Languages.TryGetValue(language, out var tokens) && tokens.TryGetValue(token, out text);
        }
    }
}

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        private readonly Entities.CustomLocalization _localization = new Entities.CustomLocalization();
        public Entities.CustomLocalization GetLocalization() => _localization;
    }

    public class InputManager
    {
        public static InputManager Instance { get; } = new InputManager();

        /// <summary>Registers the button with the game's input under "Name!modGuid", bound to the entry's key.</summary>
        public void AddButton(string modGuid, Configs.ButtonConfig button) =>
            ZInput.AddButton(button.Name + "!" + modGuid, () => button.Config.Value);
    }
}
