using UnityEngine;

namespace BetterCamera.FirstPerson
{
    // Where the crosshair points, so a first-person player can aim at it. The ray is cast from the camera
    // along where it looks, skipping the player's own body, ship and mount.
    internal static class CrosshairAim
    {
        /// <summary>
        /// RaycastNonAlloc fills at most 32 hits, in no set order, so the loop below picks the
        /// nearest.
        /// </summary>
        private static readonly RaycastHit[] Hits = new RaycastHit[32];
        private const float MaxDistance = 300f;

        private static int _mask;
        private static int Mask
        {
            get
            {
                // Zero means not built yet; the mask is built on first use.
                if (_mask != 0) return _mask;
                _mask = LayerMask.GetMask(
                    "Default", "static_solid", "Default_small", "piece", "terrain", "vehicle",
                    "character", "character_net", "character_ghost", "character_noenv", "hitbox");
                return _mask;
            }
        }

        // The direction from a point to where the crosshair points, falling back when there is no camera or
        // the target is too close to the point.
        public static Vector3 DirectionFrom(Player player, Vector3 from, Vector3 fallback)
        {
            if (!TryGetTarget(player, MaxDistance, out Vector3 target)) return fallback;
            Vector3 direction = target - from;
            // A target within 0.1 m (squared length 0.01) gives no reliable direction, so the
            // fallback is used.
            return direction.sqrMagnitude > 0.01f ? direction.normalized : fallback;
        }

        // Where the crosshair lands: the nearest solid thing along where the camera looks, else a point at
        // max distance. False when there is no camera.
        public static bool TryGetTarget(Player player, float maxDistance, out Vector3 target)
        {
            UnityEngine.Camera camera = Utils.GetMainCamera();
            if (camera == null)
            {
                target = Vector3.zero;
                return false;
            }

            Vector3 origin = camera.transform.position;
            Vector3 forward = camera.transform.forward;
            // With no hit the target stays at full range, e.g. 300 m straight ahead of the camera.
            target = origin + forward * maxDistance;

            int count = Physics.RaycastNonAlloc(origin, forward, Hits, maxDistance, Mask, QueryTriggerInteraction.Ignore);
            float nearest = maxDistance;
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = Hits[i];
                // Only a hit closer than the best so far and not the player's own replaces the
                // target.
                if (hit.distance >= nearest) continue;
                if (IsOwn(player, hit.collider)) continue;
                nearest = hit.distance;
                target = hit.point;
            }
            return true;
        }

        private static bool IsOwn(Player player, Collider collider)
        {
            Transform transform = collider.transform;
            if (transform.IsChildOf(player.transform)) return true;

            Ship ship = player.GetStandingOnShip();
            if (ship != null && transform.IsChildOf(ship.transform)) return true;

            // When riding, the saddle's character is the mount, and its colliders are skipped too.
            Sadle mount = player.m_doodadController as Sadle;
            Character riden = mount?.GetCharacter();
            return riden != null && transform.IsChildOf(riden.transform);
        }
    }
}
