/*
 * SkyBolt draws a lightning bolt between two world points. Spawn builds two world-space lines, an
 * outer coloured one and a narrower white core, that share one jagged path. Each frame, Update
 * re-kinks that path every reshapeInterval seconds and calls Fade, which shrinks both width and
 * alpha linearly toward zero. Once the lifetime is reached, the object destroys itself.
 */
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // A bolt from the sky: a coloured outer line and a white core along a kinked path that
    // re-kinks every few ms, thinning and fading out over its life.
    public class SkyBolt : MonoBehaviour
    {
        const float reshapeInterval = 0.04f;
        /// <summary>
        /// This is the core's width as a fraction of the outer line's width.
        /// </summary>
        const float coreWidth = 0.4f;

        Vector3 from, to;
        float boltWidth, boltJitter, boltLifetime, kinkSpacing;
        Color boltColor;
        LineRenderer outer, core;
        float age, reshapeTimer;

        public static void Spawn(Vector3 from, Vector3 to, float width, float jitter, float lifetime, float kinkSpacing, Color color)
        {
            var material = SasukeAssets.kirinMaterial;
            // No bolt is made without the material, or when the ends are closer than 0.5 units
            // (squared distance under 0.25).
            if (!material || (to - from).sqrMagnitude < 0.25f) return;

            var bolt = new GameObject("SasukeRinneganSkyBolt").AddComponent<SkyBolt>();
            bolt.from = from;
            bolt.to = to;
            bolt.boltWidth = width;
            bolt.boltJitter = jitter;
            bolt.boltLifetime = lifetime;
            // The floor of 0.1 keeps the corner count finite even when the spacing passed in is
            // zero or negative.
            bolt.kinkSpacing = Mathf.Max(0.1f, kinkSpacing);
            bolt.boltColor = color;
            // Both lines must exist before Reshape and Fade run, because those two write to them;
            // at age 0, Fade gives full width and full alpha.
            bolt.outer = bolt.AddLine(material);
            bolt.core = bolt.AddLine(material);
            bolt.Reshape();
            bolt.Fade();
        }

        LineRenderer AddLine(Material material)
        {
            var line = new GameObject("Bolt").AddComponent<LineRenderer>();
            line.transform.SetParent(transform, false);
            line.sharedMaterial = material;
            line.textureMode = LineTextureMode.Stretch;
            line.useWorldSpace = true;
            line.numCapVertices = 2;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            return line;
        }

        void Reshape()
        {
            var span = to - from;
            // This counts segments, not points. For example, a span of 10 with spacing 1.1 gives
            // ceil(9.09) = 10 segments and 11 positions, and there are always at least 2 segments,
            // so at least one middle corner bends.
            var kinks = Mathf.Max(2, Mathf.CeilToInt(span.magnitude / kinkSpacing));
            // This axis is perpendicular to the span; a vertical span has no cross product with
            // up, so the right axis is used instead.
            var side = Vector3.Cross(span, Vector3.up);
            if (side.sqrMagnitude < 0.0001f)
                side = Vector3.Cross(span, Vector3.right);
            side.Normalize();
            // The second axis is perpendicular to both the span and the first axis, so the jitter
            // fills a plane across the bolt.
            var up = Vector3.Cross(side, span).normalized;

            // The ends stay put; every corner between them is pushed off the straight line.
            var positions = new Vector3[kinks + 1];
            for (int i = 0; i <= kinks; i++)
            {
                positions[i] = from + span * ((float)i / kinks);
                if (i > 0 && i < kinks)
                    positions[i] += (side * Random.Range(-1f, 1f) + up * Random.Range(-1f, 1f)) * boltJitter;
            }

            // The core reuses the outer line's corners, so the white centre stays inside the
            // coloured edge.
            foreach (var line in new[] { outer, core })
            {
                line.positionCount = positions.Length;
                line.SetPositions(positions);
            }
        }

        void Fade()
        {
            // Alpha falls linearly from 1 to 0; for example, at half the lifetime both lines are
            // half as wide and half opaque.
            var alpha = 1f - age / boltLifetime;
            outer.widthMultiplier = boltWidth * alpha;
            core.widthMultiplier = boltWidth * coreWidth * alpha;

            var color = boltColor;
            color.a = alpha;
            outer.startColor = outer.endColor = color;
            core.startColor = core.endColor = new Color(1f, 1f, 1f, alpha);
        }

        void Update()
        {
            age += Time.deltaTime;
            if (age >= boltLifetime)
            {
                Destroy(gameObject);
                return;
            }

            // The timer starts at zero, so the first Update re-kinks the path right away.
            reshapeTimer -= Time.deltaTime;
            if (reshapeTimer <= 0f)
            {
                reshapeTimer = reshapeInterval;
                Reshape();
            }
            Fade();
        }
    }
}
