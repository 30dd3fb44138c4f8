using System.Collections.Generic;
using UnityEngine;

namespace BetterCamera.FirstPerson
{
    // While in first person, every loaded material with a non-zero _CamCull value has it set to 0. The
    // original values are restored when leaving first person.
    internal static class NearFoliage
    {
        private static readonly int CamCull = Shader.PropertyToID("_CamCull");
        private static readonly Dictionary<Material, float> Changed = new Dictionary<Material, float>();
        /// <summary>
        /// Instance IDs already looked at, so each material is examined once per first-person
        /// session, even when its value was 0.
        /// </summary>
        private static readonly HashSet<int> Checked = new HashSet<int>();

        // Newly loaded materials are picked up by scanning again every few seconds.
        private const float RescanInterval = 3f;
        private static float _nextScan;

        public static void Update(bool firstPerson)
        {
            if (!firstPerson)
            {
                Restore();
                return;
            }

            // Unscaled time keeps the rescans going while the game is paused or slowed.
            if (Time.unscaledTime < _nextScan) return;
            _nextScan = Time.unscaledTime + RescanInterval;

            foreach (Material material in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (!Checked.Add(material.GetInstanceID())) continue;
                if (!material.HasProperty(CamCull)) continue;

                float foliage = material.GetFloat(CamCull);
                // Zero values are neither changed nor recorded, so Restore only touches materials
                // set here.
                if (foliage == 0f) continue;

                Changed[material] = foliage;
                material.SetFloat(CamCull, 0f);
            }
        }

        public static void Restore()
        {
            // Restore runs every third-person frame; this exit keeps it cheap when nothing was
            // scanned.
            if (Checked.Count == 0) return;

            foreach (KeyValuePair<Material, float> pair in Changed)
                if (pair.Key != null) pair.Key.SetFloat(CamCull, pair.Value);

            Changed.Clear();
            Checked.Clear();
            _nextScan = 0f;
        }
    }
}
