using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    internal static class Placement {
        /// <summary>
        /// Moves the feet along the line from clear toward feet to the first wall, then out of
        /// floors and overlaps. If that fails it tries nearby spots. Without a capsule the input is
        /// returned as is.
        /// </summary>
        public static Vector3 Fit(CharacterBody self, Vector3 feet, Vector3 clear) {
            CapsuleCollider capsule = self.characterMotor ? self.characterMotor.capsuleCollider : null;
            if (!capsule) return feet;
            int mask = LayerIndex.world.mask;
            float radius = capsule.radius + 0.05f;
            // Padded by 0.05 and never shorter than a sphere, so the capsule end caps stay valid.
            float height = Mathf.Max(capsule.height, radius * 2f) + 0.05f;

            RaycastHit hit;
            if (Physics.Linecast(clear, feet + Vector3.up * radius, out hit, mask, QueryTriggerInteraction.Ignore))
                feet = hit.normal.y > 0.6f ? hit.point : hit.point + hit.normal * radius - Vector3.up * radius;
            if (Physics.Linecast(clear, feet + Vector3.up * (height - radius), out hit, mask, QueryTriggerInteraction.Ignore))
                feet = hit.normal.y < -0.6f ? hit.point - Vector3.up * height : hit.point + hit.normal * radius - Vector3.up * (height - radius);

            feet = OutOfGround(feet, height);

            // ComputePenetration needs the collider's real centre, so the foot-to-centre offset is
            // reapplied.
            Vector3 offset = capsule.transform.TransformPoint(capsule.center) - self.footPosition;
            for (int pass = 0; pass < 4; pass++) {
                if (!Overlaps(feet, radius, height)) return feet;
                int count = Physics.OverlapCapsuleNonAlloc(feet + Vector3.up * radius, feet + Vector3.up * (height - radius),
                    radius, overlaps, mask, QueryTriggerInteraction.Ignore);
                Vector3 push = Vector3.zero;
                for (int i = 0; i < count; i++) {
                    Collider rock = overlaps[i];
                    if (Physics.ComputePenetration(capsule, feet + offset, capsule.transform.rotation,
                            rock, rock.transform.position, rock.transform.rotation, out Vector3 dir, out float dist))
                        push += dir * (dist + 0.06f);
                }
                // Stops when the depenetration push is negligible, because further passes would
                // not move him.
                if (push.sqrMagnitude < 1e-4f) break;
                feet += push;
            }
            if (!Overlaps(feet, radius, height)) return feet;

            // Still stuck: try a ring of spots around him, nearest first.
            foreach (float reach in new[] { 1f, 2f, 3.5f }) {
                for (int i = 0; i < 8; i++) {
                    Vector3 spot = feet + Quaternion.AngleAxis(45f * i, Vector3.up) * Vector3.forward * reach;
                    if (Physics.Raycast(spot + Vector3.up * 1.5f, Vector3.down, out hit, 3f, mask, QueryTriggerInteraction.Ignore))
                        spot = hit.point;
                    // A candidate must be free and must also be reachable from clear without
                    // crossing geometry.
                    if (!Overlaps(spot, radius, height) && !Physics.Linecast(clear, spot + Vector3.up * (height * 0.5f), mask, QueryTriggerInteraction.Ignore))
                        return spot;
                }
            }
            return feet;
        }

        private static bool Overlaps(Vector3 feet, float radius, float height) {
            // Slightly thinner than the real radius so merely touching a surface does not count as
            // overlap.
            return Physics.CheckCapsule(feet + Vector3.up * radius, feet + Vector3.up * (height - radius),
                radius - 0.03f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        private static Vector3 OutOfGround(Vector3 feet, float height) {
            int mask = LayerIndex.world.mask;
            if (Physics.Raycast(feet + Vector3.up * 0.3f, Vector3.down, 6f, mask, QueryTriggerInteraction.Ignore))
                return feet;                       // something spans his feet - walkable
            // Finds a floor from above that lies between just over the feet and head height plus
            // 1.5 m, so he is lifted out of the ground and not onto a far-off ledge.
            if (Physics.Raycast(feet + Vector3.up * 40f, Vector3.down, out RaycastHit hit, 39.95f, mask, QueryTriggerInteraction.Ignore)
                && hit.normal.y > 0.5f && hit.point.y > feet.y + 0.05f && hit.point.y < feet.y + height + 1.5f)
                return hit.point;
            return feet;
        }

        /// <summary>
        /// Shared buffer of 16 colliders, so any overlaps beyond 16 are ignored.
        /// </summary>
        private static readonly Collider[] overlaps = new Collider[16];
    }
}
