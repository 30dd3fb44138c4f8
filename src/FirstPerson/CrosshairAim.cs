/*
 * Finds where the main camera's forward ray meets the world within 300 units and turns that point
 * into an aim direction. TryGetTarget casts one non-allocating ray against a fixed layer mask and
 * keeps the nearest hit that doesn't belong to the player, the ship they stand on, or the
 * character of their Sadle controller. With no such hit, the target is the ray's far end.
 * DirectionFrom uses the caller's fallback only when there is no camera or the target lies within
 * 0.1 units of the start point.
 */
using UnityEngine;

namespace BetterCamera.FirstPerson
{
    internal static class CrosshairAim
    {
        private const float MaxDistance = 300f;
        /// <summary>
        /// This buffer is shared by every call and holds at most 32 hits. RaycastNonAlloc returns
        /// hits in no set order, so the loop below searches for the nearest one.
        /// </summary>
        private static readonly RaycastHit[] Hits = new RaycastHit[32];

        private static int _mask;  // the cursor ray's mask, cached — layers don't change while playing

        private static int Mask => _mask == 0 ? _mask = LayerMask.GetMask(
            "Default",
            "static_solid",
            "Default_small",
            "piece",
            "terrain",
            "vehicle",
            "character",
            "character_net",
            "character_ghost",
            "character_noenv",
            "hitbox") : _mask;

        public static Vector3 DirectionFrom(Player player, Vector3 from, Vector3 fallback)
        {
            return TryGetTarget(player, MaxDistance, out var target) && (target - from).sqrMagnitude > 0.01f
                ? (target - from).normalized
                : fallback;
        }

        public static bool TryGetTarget(Player player, float maxDistance, out Vector3 target)
        {
            var camera = Utils.GetMainCamera();
            if (camera == null)
            {
                target = Vector3.zero;
                return false;
            }

            var origin = camera.transform.position;
            var direction = camera.transform.forward;
            target = origin + direction * maxDistance;

            var hitCount = Physics.RaycastNonAlloc(
                origin,
                direction,
                Hits,
                maxDistance,
                Mask,
                QueryTriggerInteraction.Ignore);

            // best starts at the full range, so each kept hit must be closer than every earlier
            // one.
            var best = maxDistance;
            for (var i = 0; i < hitCount; i++)
            {
                var hit = Hits[i];
                if (hit.distance >= best || IsOwn(player, hit.collider)) continue;
                best = hit.distance;
                target = hit.point;
            }

            return true;
        }

        private static bool IsOwn(Player player, Collider collider)
        {
            var transform = collider.transform;
            if (transform.IsChildOf(player.transform)) return true;

            var ship = player.GetStandingOnShip();
            return ship != null && transform.IsChildOf(ship.transform)
                || player.m_doodadController is Sadle { } sadle && sadle.GetCharacter() != null
                    && transform.IsChildOf(sadle.GetCharacter().transform);
        }
    }
}
