// Stand-in for the engine's rendering types: plain storage (materials, textures, meshes, renderers, lights), no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum BlendMode { One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CullMode { Back = 2 }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        // One shader object per name.
        internal static Shader Find(string name)
        {
            // Any name yields a shader here, created on first request and then reused; Unity's
            // Shader.Find returns null for a shader it cannot find.
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    // Property values keyed by Shader.PropertyToID, shared by Material and MaterialPropertyBlock.
    internal class PropertyStore
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        internal void Set(int id, object v) => values[id] = v;
        internal void CopyFrom(PropertyStore other) { values.Clear(); foreach (var kv in other.values) values[kv.Key] = kv.Value; }
    }

    public class Material : Object
    {
        internal PropertyStore store = new PropertyStore();
        public Shader shader;
        public int renderQueue = 2000;
        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }
        static int Id(string n) => Shader.PropertyToID(n);
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// True only for ids that were set on this material; Unity answers from the shader's
        /// declared properties, whether or not a value was set.
        /// </summary>
        public bool HasProperty(int id) => store.values.ContainsKey(id);
        public void SetFloat(string n, float v) => store.Set(Id(n), v);
        public void SetColor(string n, Color v) => store.Set(Id(n), v);
        public Color GetColor(string n) => store.Get(Id(n), default(Color));
        public Color GetColor(int id) => store.Get(id, default(Color));
        public void SetTexture(string n, Texture v) => store.Set(Id(n), v);
        public Texture GetTexture(string n) => store.Get<Texture>(Id(n), null);
        public void SetVector(string n, Vector4 v) => store.Set(Id(n), v);
        /// <summary>
        /// Does nothing here; in Unity it turns on a shader keyword for this material.
        /// </summary>
        public void EnableKeyword(string k) { }
    }

    public class MaterialPropertyBlock
    {
        internal PropertyStore store = new PropertyStore();
        public void SetFloat(int id, float v) => store.Set(id, v);
        public void SetColor(int id, Color v) => store.Set(id, v);
        public void Clear() => store = new PropertyStore();
    }

    public class Texture : Object
    {
        internal int width, height;
        public TextureWrapMode wrapMode;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; pixels = new Color[Math.Max(0, width * height)];
        }
        static Texture2D white;
        public static Texture2D whiteTexture
        {
            get
            {
                if (white) return white;
                white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                return white;
            }
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>
        /// Does nothing here; in Unity it uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, name = texture ? texture.name : "" };
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;
        public void MarkDynamic() { }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        /// <summary>
        /// Channels other than 0 are dropped here; Unity stores them in the mesh's further UV sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) uv = v.ToArray(); }
        public void SetColors(List<Color> c) => colors = c.ToArray();
        /// <summary>
        /// The submesh argument is ignored and the bounds are left as they were; Unity sets that
        /// submesh's indices and by default recalculates the bounds.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        /// <summary>
        /// Does nothing here, and the mesh holds no normals; Unity computes normals from the
        /// triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public struct Keyframe
    {
        internal float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        internal Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        internal Material[] materials = new Material[0];
        internal MaterialPropertyBlock block;
        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                // A new array each time: an instantiated copy shares its template's array until it sets its own.
                var m = materials.Length == 0 ? new Material[1] : (Material[])materials.Clone();
                m[0] = value; materials = m;
            }
        }
        internal virtual Mesh MeshOf() { var f = GetComponent<MeshFilter>(); return f ? f.sharedMesh : null; }
        // The world box around the mesh's bounds (a point at the object without a mesh).
        public Bounds bounds
        {
            get
            {
                var mesh = MeshOf();
                if (!mesh) return new Bounds(transform.position, Vector3.zero);
                Bounds b = mesh.bounds, w = new Bounds(transform.TransformPoint(b.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    w.Encapsulate(transform.TransformPoint(b.center + Vector3.Scale(b.extents,
                        new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
                return w;
            }
        }
        public void SetPropertyBlock(MaterialPropertyBlock b)
        {
            block = new MaterialPropertyBlock();
            block.store.CopyFrom(b.store);
        }
        public void GetPropertyBlock(MaterialPropertyBlock b)
        {
            if (block != null) b.store.CopyFrom(block.store); else b.store.values.Clear();
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        internal Mesh sharedMesh;
        internal override Mesh MeshOf() => sharedMesh;
        /// <summary>
        /// Copies the shared mesh as it stands; Unity bakes the current skinned pose.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh == null) { mesh.Clear(); return; }
            mesh.vertices = (Vector3[])sharedMesh.vertices.Clone();
            mesh.triangles = (int[])sharedMesh.triangles.Clone();
            mesh.uv = (Vector2[])sharedMesh.uv.Clone();
            mesh.colors = (Color[])sharedMesh.colors.Clone();
            mesh.bounds = sharedMesh.bounds;
        }
    }

    public enum LineTextureMode { Stretch }
    public enum LineAlignment { View }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public bool useWorldSpace = true;
        public AnimationCurve widthCurve = new AnimationCurve(new Keyframe(0f, 1f));
        public float widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public LineTextureMode textureMode;
        public LineAlignment alignment;
        public int numCapVertices;
        public int positionCount
        {
            get => positions.Length;
            set { if (value != positions.Length) Array.Resize(ref positions, Math.Max(0, value)); }
        }
        public void SetPosition(int index, Vector3 p) => positions[index] = p;
        public void SetPositions(Vector3[] ps) { for (int i = 0; i < ps.Length && i < positions.Length; i++) positions[i] = ps[i]; }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public bool emitting = true;
    }

    public enum ParticleSystemStopBehavior { StopEmitting = 1 }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        internal bool emitting = true;
        public void Stop(bool withChildren, ParticleSystemStopBehavior how)
        {
            emitting = false;
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Stop(false, how);
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        // The first enabled live camera (none unless the host makes one).
        public static Camera main
        {
            get
            {
                // No tag check here; Unity's Camera.main also requires the "MainCamera" tag.
                foreach (var c in all) if (c && c.enabled && c.gameObject.activeInHierarchy) return c;
                return null;
            }
        }
        void Awake() { all.Add(this); }
        void OnDestroy() { all.Remove(this); }
    }
}

namespace StandIn
{
    using UnityEngine;

    // GameObject.CreatePrimitive's parts: a unit mesh (bounds only), a MeshRenderer and the matching collider.
    internal static class Primitives
    {
        internal static void Build(GameObject g, PrimitiveType type)
        {
            Vector3 size = type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f)
                : type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f) : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f) : Vector3.one;
            // The mesh carries only bounds, with no vertices or triangles; Unity's primitives come
            // with full geometry.
            var mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Sphere: g.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: g.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: g.AddComponent<BoxCollider>(); break;
                // Cylinder falls here and gets a MeshCollider; Unity gives a created cylinder a
                // CapsuleCollider.
                default: g.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
        }
    }
}
