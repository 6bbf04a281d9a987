using System.Collections.Generic;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    /// <summary>
    /// Sword trail: while a swing is emitting, the blade's base and tip are sampled every frame and meshed into a
    /// Catmull-Rom ribbon that fades toward its tail. It also keeps a short history of the blade for finisher
    /// arcs, and can hold the sword at its last grown scale for a moment.
    /// Purely visual: the static methods below find the trail on the body's model and drive it.
    /// </summary>
    public class BladeTrail : MonoBehaviour
    {
        /// <summary>
        /// One blade pose: base and tip in world space and the time it was taken.
        /// </summary>
        private struct Sample
        {
            public Vector3 bottom;
            public Vector3 top;
            public float time;
        }

        /// <summary>
        /// Trail samples older than this are dropped, and their age sets the ribbon's fade.
        /// </summary>
        private const float lifetime = 0.16f;
        private const int maxSamples = 24;
        private const int subdivisions = 4;
        private const float minBladeLength = 0.3f;

        private readonly List<Sample> samples = new List<Sample>();
        private readonly List<Vector3> vertices = new List<Vector3>();
        private readonly List<Vector2> uvs = new List<Vector2>();
        private readonly List<int> triangles = new List<int>();

        private Transform bladeBase;
        private Transform bladeTip;
        private GameObject ribbon;
        private Mesh mesh;
        private MeshRenderer meshRenderer;
        private float emitUntil;
        private bool dark;
        private bool fire;
        private Transform sword;
        private float holdUntil;
        private Vector3 shownScale = Vector3.one;
        private const float historyTime = 0.6f;
        private readonly List<Sample> history = new List<Sample>();

        public static void Emit(GameObject bodyObject, float seconds, bool dark = false)
        {
            var trail = Find(bodyObject);
            if (!trail) return;
            trail.emitUntil = Time.time + seconds;
            trail.dark = dark;
            trail.fire = false;
        }

        /// <summary>Keeps the sword at its last grown scale for the given time while it would otherwise be shrunk.</summary>
        public static void Hold(GameObject bodyObject, float seconds)
        {
            var trail = Find(bodyObject);
            if (trail) trail.holdUntil = Time.time + seconds;
        }

        private void HoldSword(float now)
        {
            if (!sword) return;
            var scale = sword.localScale;
            // A sword above 0.5 in x counts as grown; its scale is stored so it can be shown while
            // shrunk.
            if (scale.x > 0.5f) { shownScale = scale; return; }      // grown: remember it
            if (now < holdUntil) sword.localScale = shownScale;      // shrunk: show the last grown size
        }

        /// <summary>
        /// The tip's path over the swing so far: the first and last tip positions in the blade history
        /// since the given time. Finisher arcs are built from it, so a cut follows the way the blade went.
        /// </summary>
        public static bool Swing(GameObject bodyObject, float since, out Vector3 first, out Vector3 last)
        {
            first = last = default;
            var trail = Find(bodyObject);
            if (!trail) return false;
            bool found = false;
            foreach (Sample sample in trail.history)
            {
                // Samples from before the swing started are ignored, so first is the earliest tip
                // after since.
                if (sample.time < since) continue;
                if (!found) first = sample.top;
                last = sample.top;
                found = true;
            }
            return found;
        }

        public static void Stop(GameObject bodyObject)
        {
            var trail = Find(bodyObject);
            if (trail) trail.emitUntil = 0f;
        }

        // The body may have no model; everything visual then does nothing.
        private static BladeTrail Find(GameObject bodyObject)
        {
            var location = bodyObject ? bodyObject.GetComponent<RoR2.ModelLocator>() : null;
            if (!location || !location.modelTransform) return null;
            return location.modelTransform.GetComponent<BladeTrail>();
        }

        private void Awake()
        {
            var locator = GetComponent<ChildLocator>();
            if (!locator) return;
            bladeBase = locator.FindChild("BladeBase");
            bladeTip = locator.FindChild("BladeTip");
            sword = locator.FindChild("Sword");
        }

        private void LateUpdate()
        {
            float now = Time.time;
            HoldSword(now);
            while (history.Count > 0 && now - history[0].time > historyTime) history.RemoveAt(0);
            // Blade history for finisher arcs, skipped while the blade is too short to be seen
            if (bladeBase && bladeTip && (bladeTip.position - bladeBase.position).sqrMagnitude > minBladeLength * minBladeLength) history.Add(new Sample { bottom = bladeBase.position, top = bladeTip.position, time = now });
            // Track the current pose while swinging
            if (now < emitUntil && bladeBase && bladeTip)
            {
                Vector3 b = bladeBase.position;
                Vector3 t = bladeTip.position;
                if ((t - b).sqrMagnitude > minBladeLength * minBladeLength)
                {
                    // Trail samples are newest first; at most 24 are kept, the oldest dropped from
                    // the end.
                    samples.Insert(0, new Sample { bottom = b, top = t, time = now });
                    if (samples.Count > maxSamples) samples.RemoveAt(samples.Count - 1);
                }
            }
            while (samples.Count > 0 && now - samples[samples.Count - 1].time > lifetime) samples.RemoveAt(samples.Count - 1);

            // A ribbon needs at least two poses.
            if (samples.Count < 2)
            {
                if (ribbon) ribbon.SetActive(false);
                return;
            }

            // Dark takes priority over fire; the fire flag is reset by Emit.
            var mat = (dark && SasukeAssets.bladeTrailDarkMaterial) ? SasukeAssets.bladeTrailDarkMaterial
                    : (fire && SasukeAssets.bladeTrailFireMaterial) ? SasukeAssets.bladeTrailFireMaterial
                    : SasukeAssets.bladeTrailMaterial;
            // Without a material the ribbon is left as it was.
            if (!mat) return;
            if (!ribbon) CreateRibbon();
            ribbon.SetActive(true);
            meshRenderer.sharedMaterial = mat;
            Rebuild(now);
        }

        private void CreateRibbon()
        {
            ribbon = new GameObject("SasukeRinneganBladeTrail");
            mesh = new Mesh { name = "SasukeRinneganBladeTrail" };
            mesh.MarkDynamic();
            ribbon.AddComponent<MeshFilter>().sharedMesh = mesh;
            meshRenderer = ribbon.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
        }

        private void Rebuild(float now)
        {
            vertices.Clear();
            uvs.Clear();
            triangles.Clear();
            // Each span between neighbours gives 4 interpolated pairs; end spans reuse their end
            // sample as the missing neighbour.
            for (int i = 0; i < samples.Count - 1; i++)
            {
                Sample p0 = samples[Mathf.Max(i - 1, 0)];
                Sample p1 = samples[i];
                Sample p2 = samples[i + 1];
                Sample p3 = samples[Mathf.Min(i + 2, samples.Count - 1)];
                for (int j = 0; j < subdivisions; j++)
                {
                    float t = (float)j / subdivisions;
                    AddPair(
                        CatmullRom(p0.bottom, p1.bottom, p2.bottom, p3.bottom, t),
                        CatmullRom(p0.top, p1.top, p2.top, p3.top, t),
                        Mathf.Lerp(p1.time, p2.time, t), now);
                }
            }
            // The oldest pose closes the ribbon, since the loop stops short of t = 1.
            Sample last = samples[samples.Count - 1];
            AddPair(last.bottom, last.top, last.time, now);
            // Two triangles per quad between consecutive bottom/top pairs.
            for (int i = 0; i + 3 < vertices.Count; i += 2)
            {
                triangles.Add(i);
                triangles.Add(i + 1);
                triangles.Add(i + 2);
                triangles.Add(i + 1);
                triangles.Add(i + 3);
                triangles.Add(i + 2);
            }
            mesh.Clear();
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
        }

        private void AddPair(Vector3 bottom, Vector3 top, float time, float now)
        {
            // u runs from 0 at the newest pose to 1 at one lifetime old, so the material can fade
            // the tail.
            float u = Mathf.Clamp01((now - time) / lifetime);
            vertices.Add(bottom);
            vertices.Add(top);
            uvs.Add(new Vector2(u, 0f));
            uvs.Add(new Vector2(u, 1f));
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            // Standard uniform Catmull-Rom: passes through p1 at t = 0 and p2 at t = 1.
            return 0.5f * ((2f * p1) + (p2 - p0) * t + ((2f * p0) - (5f * p1) + (4f * p2) - p3) * t2 + ((3f * p1) - p0 - (3f * p2) + p3) * t3);
        }

        private void OnDisable()
        {
            samples.Clear();
            history.Clear();
            if (ribbon) ribbon.SetActive(false);
        }

        private void OnDestroy()
        {
            if (ribbon) Destroy(ribbon);
            if (mesh) Destroy(mesh);
        }
    }
}
