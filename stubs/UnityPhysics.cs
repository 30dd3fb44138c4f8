// Stand-in for Unity's physics: axis-aligned box colliders on layers, with real ray and sphere
// casts against them (the sphere cast treats each box as grown by the radius).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class LayerMask
    {
        private static readonly List<string> Names = new List<string>
        {
            "Default", "static_solid", "Default_small", "piece", "terrain", "vehicle", "character",
            "character_net", "character_ghost", "character_noenv", "hitbox", "viewblock", "UI",
        };

        public static int NameToLayer(string name) => Names.IndexOf(name);

        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string name in names)
                if (NameToLayer(name) >= 0) mask |= 1 << NameToLayer(name);
            return mask;
        }
    }

    public class Rigidbody : Component { }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is Rigidbody body) return body;
                return null;
            }
        }
    }

    /// <summary>A box around its transform's position, not turned with it.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
            => SphereCast(origin, 0f, direction, out hit, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit,
            float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            hit = Cast(origin, radius, direction, maxDistance, layerMask, query)
                .OrderBy(h => h.distance).FirstOrDefault();
            return hit.collider != null;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction query)
        {
            int count = 0;
            foreach (RaycastHit h in Cast(origin, 0f, direction, maxDistance, layerMask, query))
                if (count < results.Length) results[count++] = h;
            return count;
        }

        private static IEnumerable<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction query)
        {
            Vector3 dir = direction.normalized;
            // Only box colliders are tested here, while Unity's casts test every collider type.
            foreach (BoxCollider box in Resources.FindObjectsOfTypeAll<BoxCollider>())
            {
                if (!box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.isTrigger && query == QueryTriggerInteraction.Ignore) continue;
                // Growing the box by the radius on every axis keeps square corners, so a sphere
                // cast here can hit near an edge or corner where Unity's sweep, whose grown shape
                // is rounded there, would pass by.
                Vector3 half = Vector3.Scale(box.size, box.transform.lossyScale) * 0.5f + Vector3.one * radius;
                Vector3 min = box.transform.position - half, max = box.transform.position + half;
                if (Slab(origin, dir, min, max, out float t, out Vector3 normal) && t <= maxDistance)
                    yield return new RaycastHit { point = origin + dir * t - normal * radius, normal = normal, distance = t, collider = box };
            }
        }

        // Ray against box by slabs; a ray starting inside gives no hit.
        private static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter, out Vector3 normal)
        {
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-8f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) return false;
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                float sign = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    normal = new Vector3(i == 0 ? sign : 0f, i == 1 ? sign : 0f, i == 2 ? sign : 0f);
                }
                tExit = Math.Min(tExit, t2);
            }
            return tEnter >= 0f && tEnter <= tExit;
        }
    }
}
