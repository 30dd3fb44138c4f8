using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace BetterCamera.Core
{
    internal enum KeyModifier
    {
        None,
        Alt,
        Ctrl,
        Shift,
    }

    /// <summary>
    /// A key with an optional modifier, each in its own config entry. The key entry is the one
    /// Jotunn's controls menu rebinds.
    /// </summary>
    internal sealed class KeyBinding
    {
        private static readonly List<KeyBinding> Bound = new List<KeyBinding>();
        private readonly ConfigEntry<KeyModifier> _modifier;

        private KeyBinding(ConfigEntry<KeyCode> key, ConfigEntry<KeyModifier> modifier)
        {
            KeyEntry = key;
            _modifier = modifier;
        }

        public ConfigEntry<KeyCode> KeyEntry { get; }

        public static KeyBinding Bind(ConfigFile config, string section, string key, KeyCode defaultKey,
            KeyModifier defaultModifier, string description)
        {
            var binding = new KeyBinding(
                config.Bind(section, key, defaultKey, description),
                config.Bind(section, key + " Modifier", defaultModifier,
                    "Held with the \"" + key + "\" key: None, Alt, Ctrl or Shift."));
            // Binding the same setting again, as a reloaded plug-in does, replaces the old binding.
            Bound.RemoveAll(b => b.KeyEntry.Definition.Section == section && b.KeyEntry.Definition.Key == key);
            Bound.Add(binding);
            return binding;
        }

        /// <summary>A bound key with a modifier went down this frame with its modifier held.</summary>
        public static bool AnyComboDown()
        {
            foreach (var binding in Bound)
            {
                if (binding._modifier.Value != KeyModifier.None && binding.IsDown())
                    return true;
            }

            return false;
        }

        /// <summary>The key went down this frame with its modifier held.</summary>
        public bool IsDown() => KeyInput.IsDown(new KeyboardShortcut(KeyEntry.Value)) && Accepts();

        public bool IsHeld() => KeyEntry.Value != KeyCode.None && UnityInput.Current.GetKey(KeyEntry.Value) && Accepts();

        /// <summary>The modifier is held, or none is needed.</summary>
        public bool Accepts() => _modifier.Value switch
        {
            KeyModifier.Alt => Held(KeyCode.LeftAlt, KeyCode.RightAlt),
            KeyModifier.Ctrl => Held(KeyCode.LeftControl, KeyCode.RightControl),
            KeyModifier.Shift => Held(KeyCode.LeftShift, KeyCode.RightShift),
            _ => true,
        };

        public override string ToString() =>
            _modifier.Value == KeyModifier.None ? KeyEntry.Value.ToString() : _modifier.Value + " + " + KeyEntry.Value;

        private static bool Held(KeyCode left, KeyCode right) =>
            UnityInput.Current.GetKey(left) || UnityInput.Current.GetKey(right);
    }
}
