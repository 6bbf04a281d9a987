using UnityEngine;
using RoR2;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Fits the body's capsule at a wanted foot position: pulled back along the line from a known clear point
    // when that line is blocked, lifted out of ground, pushed out of overlaps, and failing that moved to the
    // nearest free spot on rings around it.
    internal static class Placement {
        /// <summary>
        /// At most 16 overlapping colliders are weighed in each pass.
        /// </summary>
        static readonly Collider[] overlaps = new Collider[16];

        public static Vector3 Fit(CharacterBody self, Vector3 feet, Vector3 clear) {
            var capsule = self.characterMotor ? self.characterMotor.capsuleCollider : null;
            if (!capsule) return feet;
            int mask = LayerIndex.world.mask;
            // Radius padded by 0.05. The height is never less than the diameter, so the two sphere
            // centers never cross.
            float r = capsule.radius + 0.05f, h = Mathf.Max(capsule.height, r * 2f) + 0.05f;
            // Traces from the clear point to the lower sphere center. The second trace goes to the
            // upper one.
            if (Physics.Linecast(clear, feet + Vector3.up * r, out RaycastHit hit, mask, QueryTriggerInteraction.Ignore))
                feet = hit.normal.y > 0.6f ? hit.point : hit.point + hit.normal * r - Vector3.up * r; // floors lift clear, walls step back
            if (Physics.Linecast(clear, feet + Vector3.up * (h - r), out hit, mask, QueryTriggerInteraction.Ignore))
                feet = hit.normal.y < -0.6f ? hit.point - Vector3.up * h : hit.point + hit.normal * r - Vector3.up * (h - r); // ceilings drop below
            feet = OutOfGround(feet, h);
            // The offset from the feet to the collider center, needed to place the capsule for
            // ComputePenetration.
            Vector3 fromFeet = capsule.transform.TransformPoint(capsule.center) - self.footPosition; // the live collider's center

            for (int pass = 0; pass < 4; pass++) {
                if (!Overlaps(feet, r, h)) return feet;
                int got = Physics.OverlapCapsuleNonAlloc(feet + Vector3.up * r, feet + Vector3.up * (h - r), r, overlaps, mask, QueryTriggerInteraction.Ignore);
                Vector3 push = Vector3.zero;
                // Sums every overlap's separation vector, each with 0.06 extra, and repeats up to
                // four times.
                for (int i = 0; i < got; i++) { // full penetration depth
                    if (Physics.ComputePenetration(capsule, feet + fromFeet, capsule.transform.rotation,
                            overlaps[i], overlaps[i].transform.position, overlaps[i].transform.rotation, out Vector3 dir, out float dist))
                        push += dir * (dist + 0.06f);
                }
                // Stops when overlaps remain but yield no push.
                if (push.sqrMagnitude < 0.0001f) break;
                feet += push;
            }
            if (!Overlaps(feet, r, h)) return feet;

            // 24 candidates: eight spokes at 45 degrees on rings of 1, 2 and 3.5, nearest ring
            // first.
            foreach (float step in new[] { 1f, 2f, 3.5f }) for (int spoke = 0; spoke < 8; spoke++) {
                Vector3 to = feet + Quaternion.AngleAxis(spoke * 45f, Vector3.up) * Vector3.forward * step;
                // Each candidate is snapped to a floor within 1.5 below it.
                if (Physics.Raycast(to + Vector3.up * 1.5f, Vector3.down, out RaycastHit floor, 3f, mask, QueryTriggerInteraction.Ignore)) to = floor.point;
                // A spot is rejected if it overlaps or if the line from the clear point to
                // mid-height is blocked.
                if (Overlaps(to, r, h) || Physics.Linecast(clear, to + Vector3.up * (h * 0.5f), mask, QueryTriggerInteraction.Ignore)) continue;
                return to;
            }
            // nothing free within the rings: keep the pushed position
            return feet;
        }

        static bool Overlaps(Vector3 feet, float radius, float height) =>
            Physics.CheckCapsule(feet + Vector3.up * radius, feet + Vector3.up * (height - radius), radius - 0.03f,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore);

        static Vector3 OutOfGround(Vector3 feet, float height) {
            int mask = LayerIndex.world.mask;
            // Ground just below the feet means they already stand on something.
            if (Physics.Raycast(feet + Vector3.up * 0.3f, Vector3.down, 6f, mask, QueryTriggerInteraction.Ignore))
                return feet;
            // The ray stops 0.05 above the feet. It takes only an upward-facing surface from 0.05
            // up to height + 1.5 above the feet.
            if (Physics.Raycast(feet + Vector3.up * 40f, Vector3.down, out RaycastHit hit, 39.95f, mask, QueryTriggerInteraction.Ignore)
                && hit.normal.y > 0.5f && hit.point.y > feet.y + 0.05f && hit.point.y < feet.y + height + 1.5f)
                return hit.point;
            return feet;
        }
    }
}
