/*
 * Reports whether a configured shortcut was pressed this frame: its main key went down just now
 * while every modifier is held.
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace BetterCamera.Core
{
    internal static class KeyInput
    {
        public static bool IsDown(KeyboardShortcut shortcut)
        {
            // A shortcut with no main key never fires.
            if (shortcut.MainKey == KeyCode.None || !UnityInput.Current.GetKeyDown(shortcut.MainKey))
                return false;

            foreach (KeyCode modifier in shortcut.Modifiers)
            {
                if (!UnityInput.Current.GetKey(modifier))
                    return false;
            }

            return true;
        }
    }
}
