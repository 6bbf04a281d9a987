using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // An effect placed at the strike point, with the effect data's start up in the sky: a small
    // scale draws one bolt, a large one several bolts spread over the area and landing on the ground.
    public class SkyBolts : MonoBehaviour
    {
        const float strikeScale = 5f;
        const int sideBolts = 3;

        public static readonly Color boltColor = new Color(0.55f, 0.8f, 1f);

        void Start()
        {
            var effect = GetComponent<EffectComponent>();
            var data = effect ? effect.effectData : null;
            // Without a start point in the effect data there is nothing to draw from, so no bolt
            // is spawned.
            if (data == null || data.start == Vector3.zero) return;

            var end = transform.position;
            var start = data.start;
            // Scale is floored at 0.5; from 5 upward the effect counts as an area strike.
            var scale = Mathf.Max(0.5f, data.scale);
            if (scale < strikeScale)
            {
                SkyBolt.Spawn(start, end, 0.45f, 0.9f, 0.3f, 1.1f, boltColor);
                return;
            }

            for (int i = 0; i < sideBolts; i++)
            {
                var from = start + Flat(Random.insideUnitCircle * 0.5f * scale);
                // Both ends are scattered within half the scale around their points, and each
                // landing point is snapped to the ground.
                var to = OnGround(end + Flat(Random.insideUnitCircle * 0.5f * scale));
                SkyBolt.Spawn(from, to, 0.04f * scale, 0.08f * scale, 0.35f, 0.1f * scale, boltColor);
            }
        }

        static Vector3 Flat(Vector2 offset)
        {
            return new Vector3(offset.x, 0f, offset.y);
        }

        // The world surface just under a point, or the point itself if there is none nearby.
        public static Vector3 OnGround(Vector3 point)
        {
            // Casts from 5 units above the point down 15 units, so ground up to 10 units below it
            // is found.
            if (Physics.Raycast(point + Vector3.up * 5f, Vector3.down, out var hit, 15f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point;
            return point;
        }
    }
}
