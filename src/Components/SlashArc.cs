using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    /// <summary>
    /// A single sword-slash arc: a ring-shaped ribbon in the plane of the swing that sweeps open over a short
    /// time, then spreads slightly and fades out. Purely visual.
    /// </summary>
    public class SlashArc : MonoBehaviour
    {
        private const int segments = 28;
        private const float halfArc = 80f;
        private const float sweepTime = 0.07f;
        private const float fadeTime = 0.2f;
        private const float innerRadius = 0.7f;
        private const float outerRadius = 2.5f;
        private const float minTurn = 12f;

        private readonly List<Vector3> vertices = new List<Vector3>();
        private readonly List<Vector2> uvs = new List<Vector2>();
        private readonly List<Color> colors = new List<Color>();
        private readonly List<int> triangles = new List<int>();

        private Vector3 center;
        private Vector3 start;
        private Vector3 axis;
        private float age;
        private bool current;
        private bool bolted;
        private Mesh mesh;

        /// <summary>
        /// A finisher cut, built from the blade's actual travel: the plane is the one spanned by where the
        /// blade started and where it ended, and the arc is centred on the facing. Returns false when the swing
        /// history has nothing usable or the blade turned too little.
        /// </summary>
        public static bool Spawn(GameObject bodyObject, Vector3 center, Vector3 facing, float since, bool fire)
        {
            if (!BladeTrail.Swing(bodyObject, since, out Vector3 first, out Vector3 last)) return false;
            Vector3 from = first - center, to = last - center;
            // Points within 0.1 of the center or a turn under 12 degrees give no usable plane.
            if (from.sqrMagnitude < 0.01f || to.sqrMagnitude < 0.01f || Vector3.Angle(from, to) < minTurn) return false;
            // The cross product of the start and end directions is the normal of the plane of the
            // swing.
            return Create(center, Vector3.Cross(from, to).normalized, facing, from, to, fire);
        }

        /// <summary>An arc without blade history: a level sweep around the facing, tilted one way or the other by side.</summary>
        public static void SpawnSlanted(Vector3 center, Vector3 facing, bool fire, int side)
        {
            // The tilt alternates with side.
            facing.y = 0f;
            if (facing.sqrMagnitude < 0.0001f) facing = Vector3.forward;
            facing.Normalize();
            // Even sides tilt the arc plane 35 degrees one way about the facing, odd sides the
            // other way.
            Vector3 up = Quaternion.AngleAxis(side % 2 == 0 ? 35f : -35f, facing) * Vector3.up;
            // A 120 degree sweep centred on the facing in the tilted plane.
            Vector3 from = (Quaternion.AngleAxis(-60f, up) * facing);
            Vector3 to = (Quaternion.AngleAxis(60f, up) * facing);
            Create(center, up, facing, from, to, fire);
        }

        private static bool Create(Vector3 center, Vector3 axis, Vector3 facing, Vector3 a, Vector3 b, bool fire)
        {
            var material = fire && SasukeAssets.bladeTrailFireMaterial ? SasukeAssets.bladeTrailFireMaterial : SasukeAssets.bladeTrailMaterial;
            if (!material) return false;
            // The facing projected into the arc plane centres the arc; if it lies nearly along the
            // axis, the mean of the two blade directions is used instead.
            Vector3 mid = Vector3.ProjectOnPlane(facing, axis);
            if (mid.sqrMagnitude < 0.04f) mid = Vector3.ProjectOnPlane(a.normalized + b.normalized, axis);
            if (mid.sqrMagnitude < 0.0001f) return false;
            mid.Normalize();

            var go = new GameObject("SasukeRinneganSlash");
            var arc = go.AddComponent<SlashArc>();
            arc.center = center;
            arc.axis = axis;
            // The arc runs from -80 to +80 degrees around mid, so it spans 160 degrees.
            arc.start = Quaternion.AngleAxis(-halfArc, axis) * mid;
            // Only non-fire slashes get the lightning bolt.
            arc.current = !fire;
            arc.mesh = new Mesh { name = "SasukeRinneganSlash" };
            arc.mesh.MarkDynamic();
            go.AddComponent<MeshFilter>().sharedMesh = arc.mesh;
            var meshRenderer = go.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            arc.Rebuild();
            return true;
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= sweepTime + fadeTime) { Destroy(gameObject); return; }
            // Once the sweep is complete, a bolt runs along the arc near its outer edge (not for fire slashes).
            if (current && !bolted && age >= sweepTime)
            {
                bolted = true;
                // The bolt runs from a quarter to four fifths of the arc at radius 2.375, near the
                // 2.5 outer edge.
                LightningBolt.Create(Point(0.25f, 2.375f), Point(0.8f, 2.375f),
                    0.06f, 0.12f, true, false);
            }
            Rebuild();
        }

        private Vector3 Point(float s, float radius)
        {
            // s from 0 to 1 maps to 0 to 160 degrees from the arc's start.
            return center + Quaternion.AngleAxis(s * halfArc * 2f, axis) * start * radius;
        }

        private void Rebuild()
        {
            float reveal = Mathf.Clamp01(age / sweepTime);
            float fade = Mathf.Clamp01((age - sweepTime) / fadeTime);
            // Alpha falls off slowly at first, then fast: at half fade it is still 0.75.
            float alpha = 1f - fade * fade;
            float spread = 1f + 0.12f * fade;
            // The ribbon is widest mid-arc and tapers to the outer edge at both ends; it spreads slightly as it fades.
            vertices.Clear();
            uvs.Clear();
            colors.Clear();
            triangles.Clear();
            for (int i = 0; i <= segments; i++)
            {
                // Only the revealed part of the arc is meshed; its segments squeeze into that part
                // as it opens.
                float s = reveal * i / segments;
                // drag is 0 at the ends and 1 mid-arc, so the inner edge reaches innerRadius only
                // in the middle.
                float drag = Mathf.Pow(Mathf.Sin(s * Mathf.PI), 0.6f);
                float outer = outerRadius * spread;
                float inner = outer - (outer - innerRadius) * drag;
                // u is 0 at the leading edge and 1 at the start of the arc.
                float u = reveal > 0f ? (reveal - s) / reveal : 0f;
                vertices.Add(Point(s, inner) - center);
                vertices.Add(Point(s, outer) - center);
                uvs.Add(new Vector2(u, 0f));
                uvs.Add(new Vector2(u, 1f));
                colors.Add(new Color(1f, 1f, 1f, alpha));
                colors.Add(new Color(1f, 1f, 1f, alpha));
            }
            for (int i = 0; i + 3 < vertices.Count; i += 2)
            {
                triangles.Add(i);
                triangles.Add(i + 1);
                triangles.Add(i + 2);
                triangles.Add(i + 1);
                triangles.Add(i + 3);
                triangles.Add(i + 2);
            }
            // Vertices are relative to the center, so the object sits at the arc's center.
            transform.position = center;
            mesh.Clear();
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetColors(colors);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
        }

        private void OnDestroy()
        {
            if (mesh) Destroy(mesh);
        }
    }
}
