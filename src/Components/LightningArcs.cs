using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Electric branches dancing around the object (within a sphere of radius 1). One burst of instant
    // zigzag lines now and then; `interval` is how often a branch re-jumps, `showChance` how
    // often one shows (branches are hidden some of the time, like fire licking in and out).
    public class LightningArcs : MonoBehaviour
    {
        public enum Shape
        {
            Sphere, // on the unit sphere around the parent
            Segment // along the parent (+z), from -length/2 to +length/2
        }

        // How they are spread around the surface.
        public Shape shape = Shape.Sphere;

        // How many branches are live at once.
        public int count = 4;

        // How far out their far ends can reach.
        public float reachMin = 0.4f;
        public float reachMax = 1f;

        // Segment length, when shape is Segment.
        public float length = 0.75f;

        // Bolt width.
        public float width = 0.035f;

        // Average seconds between re-jumps; each delay is varied a little.
        public float interval = 0.05f;

        // Chance a branch shows at each re-jump.
        public float showChance = 0.8f;

        // Corners per bolt, counting both ends.
        public int points = 8;

        // Corner offset, relative to the bolt's length.
        public float jag = 0.2f;

        // Seconds over which the arcs fade out. Zero or negative: they never do.
        public float lifetime = -1f;

        public Material material;
        public Color color = new Color(0.8f, 0.92f, 1f, 1f);

        LineRenderer[] lines;
        float nextJump;
        float age;

        void Awake()
        {
            // The array is sized from `count` once, here; changing `count` or `points` later has
            // no effect on these lines.
            lines = new LineRenderer[count];
            for (int i = 0; i < count; i++)
            {
                var child = new GameObject("Arc" + i);
                child.transform.SetParent(transform, false);

                // Local space, so the arcs move with the parent.
                var line = child.AddComponent<LineRenderer>();
                line.useWorldSpace = false;
                line.positionCount = points;
                line.sharedMaterial = material;
                // Each bolt tapers from full width at its root to 30% at its far end.
                line.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.3f));
                line.textureMode = LineTextureMode.Stretch;
                line.alignment = LineAlignment.View;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                // Hidden until the first re-jump decides whether each branch shows.
                line.enabled = false;
                lines[i] = line;
            }
        }

        void OnEnable()
        {
            age = 0f;
            // A zero `nextJump` makes the first Update redraw at once instead of waiting an
            // interval.
            nextJump = 0f;
        }

        void OnDisable()
        {
            if (lines != null)
                foreach (var line in lines)
                    if (line) line.enabled = false;
        }

        void Update()
        {
            age += Time.deltaTime;

            var shown = 1f;
            if (lifetime > 0f)
            {
                // With lifetime 2, at age 0.5 the arcs are drawn at 75% alpha; the fade only takes
                // effect at re-jumps, not every frame.
                shown = 1f - age / lifetime;
                if (shown <= 0f)
                {
                    foreach (var line in lines) line.enabled = false;
                    return;
                }
            }

            if (age < nextJump) return;
            // Each delay is 70% to 130% of `interval`, so with 0.05 the next jump lands 0.035 to
            // 0.065 s later.
            nextJump = age + interval * UnityEngine.Random.Range(0.7f, 1.3f);

            var color = new Color(this.color.r, this.color.g, this.color.b, this.color.a * shown);
            foreach (var line in lines)
                Redraw(line, color);
        }

        void Redraw(LineRenderer line, Color shown)
        {
            line.enabled = UnityEngine.Random.value < showChance;
            if (!line.enabled) return;

            // Sphere branches all start near the centre; Segment branches start anywhere along the
            // local z axis.
            var start = shape == Shape.Sphere
                ? UnityEngine.Random.insideUnitSphere * 0.05f
                : new Vector3(0f, 0f, UnityEngine.Random.Range(-length / 2f, length / 2f));
            var reach = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(reachMin, reachMax);

            // Two axes across the bolt, used to push each corner sideways.
            var side = Vector3.Cross(reach, UnityEngine.Random.onUnitSphere).normalized;
            var up = Vector3.Cross(reach.normalized, side);

            var jag = this.jag * reach.magnitude;
            for (int i = 0; i < points; i++)
            {
                // Needs `points` of at least 2, or this divides by zero.
                var f = (float)i / (points - 1);
                // Sine is zero at both ends, so the root and tip stay on the straight line and the
                // middle bulges most.
                var arc = Mathf.Sin(f * Mathf.PI);
                var offset = (side * UnityEngine.Random.Range(-1f, 1f) + up * UnityEngine.Random.Range(-1f, 1f)) * jag * arc;
                line.SetPosition(i, start + reach * f + offset);
            }

            line.widthMultiplier = width * UnityEngine.Random.Range(0.7f, 1.3f);
            line.startColor = shown;
            // The far end is drawn at 60% of the near end's alpha.
            line.endColor = new Color(shown.r, shown.g, shown.b, shown.a * 0.6f);
        }
    }
}
