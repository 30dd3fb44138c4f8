/*
 * Registers every embedded JSON translation resource with the Jotunn localization, taking the
 * language name from the part of the resource name between the fixed prefix and suffix.
 */
using System;
using System.Reflection;
using Jotunn.Entities;
using Jotunn.Managers;

namespace BetterCamera.Core
{
    internal static class Translations
    {
        private const string ResourcePrefix = "BetterCamera.Translations.";
        private const string ResourceSuffix = ".json";

        public static void Load()
        {
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
            Assembly assembly = Assembly.GetExecutingAssembly();

            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (!name.StartsWith(ResourcePrefix, StringComparison.Ordinal) || !name.EndsWith(ResourceSuffix, StringComparison.Ordinal))
                    continue;

                // Both ends are stripped, so for example BetterCamera.Translations.English.json
                // gives English.
                string language = name.Substring(
                    ResourcePrefix.Length,
                    name.Length - ResourcePrefix.Length - ResourceSuffix.Length);

                // Each resource's whole text is read and added as one JSON file for that language,
                // and the reader is disposed after each one.
                using (System.IO.StreamReader reader = new System.IO.StreamReader(assembly.GetManifestResourceStream(name)))
                {
                    localization.AddJsonFile(language, reader.ReadToEnd());
                }
            }
        }
    }
}
