using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // A jagged white line between two points that re-jumps every few ms, flickers and fades out.
    // `pinned` holds both ends still with the bulge in the middle; unpinned, the offset grows
    // toward the far end.
    public class LightningBolt : MonoBehaviour
    {
        const int points = 10;
        const float interval = 0.04f;
        const float jag = 0.14f;

        LineRenderer line;
        Vector3 from, to;
        bool pinned;
        float width, lifetime, age, nextJump;
        Color color;

        // Fades out over `lifetime` seconds; `dark` draws with the dark material.
        public static void Create(Vector3 from, Vector3 to, float width, float lifetime, bool pinned, bool dark = false)
        {
            var material = dark ? SasukeAssets.darkArcMaterial : SasukeAssets.arcMaterial;
            if (!material) return;

            var instance = new GameObject("SasukeRinneganLightningBolt").AddComponent<LightningBolt>();
            instance.from = from;
            instance.to = to;
            instance.width = width;
            instance.lifetime = lifetime;
            instance.pinned = pinned;
            // The dark material keeps its own colour; the normal one is tinted pale blue.
            instance.color = dark ? Color.white : new Color(0.8f, 0.92f, 1f, 1f);

            // World-space bolt.
            var line = instance.gameObject.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.positionCount = points;
            line.sharedMaterial = material;
            line.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.35f));
            line.textureMode = LineTextureMode.Stretch;
            line.alignment = LineAlignment.View;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            instance.line = line;

            // Drawn at full alpha at once so the bolt is visible before its first Update.
            instance.Redraw(1f);
        }

        void Update()
        {
            age += Time.deltaTime;
            // Also the teardown: once alpha reaches zero the object destroys itself.
            var alpha = 1f - age / lifetime;
            if (alpha <= 0f)
            {
                Destroy(gameObject);
                return;
            }

            if (age < nextJump) return;
            nextJump = age + interval * Random.Range(0.7f, 1.3f);
            Redraw(alpha);
        }

        void Redraw(float alpha)
        {
            var span = to - from;
            // Coincident ends fall back to an up axis, so normalising a zero vector is avoided.
            var axis = span.sqrMagnitude > 0.0001f ? span.normalized : Vector3.up;
            var side = Vector3.Cross(axis, Random.onUnitSphere);
            // A random vector parallel to the axis gives a near-zero cross product; the right axis
            // replaces it.
            side = side.sqrMagnitude > 0.0001f ? side.normalized : Vector3.Cross(axis, Vector3.right).normalized;
            var up = Vector3.Cross(axis, side);

            // Corner offsets scale with bolt length: a 5-unit bolt pushes corners up to 0.7 units.
            var jag = LightningBolt.jag * span.magnitude;
            for (int i = 0; i < points; i++)
            {
                var f = (float)i / (points - 1);
                // Pinned: both ends still, bulging in the middle. Unpinned: the offset grows toward the far end.
                var arc = pinned ? Mathf.Sin(f * Mathf.PI) : Mathf.Sin(f * Mathf.PI * 0.5f);
                var offset = (side * Random.Range(-1f, 1f) + up * Random.Range(-1f, 1f)) * jag * arc;
                line.SetPosition(i, from + span * f + offset);
            }

            // Hiding some redraws makes the bolt flicker.
            line.enabled = Random.value < 0.85f;
            line.widthMultiplier = width * Random.Range(0.7f, 1.3f);
            line.startColor = new Color(color.r, color.g, color.b, alpha);
            line.endColor = new Color(color.r, color.g, color.b, alpha * 0.6f);
        }
    }
}
