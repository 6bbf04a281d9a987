// Stand-in for the engine's AssetBundle and Addressables: assets are blank templates named in a plain-text placeholder file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    // The placeholder file: one asset per line, "<Type> <name> [key=value ...]" (Type: GameObject, Material, Sprite,
    // Texture, Texture2D, Shader, Mesh). '#' starts a comment.
    // Indented lines under a GameObject describe the prefab:
    //   <path> [Component ...] [key=value ...]   a child transform; path is '/'-separated from the root, '.' is the root.
    //        Components are type names (e.g. SkinnedMeshRenderer, Light, ParticleSystem, CapsuleCollider, Animator,
    //        ChildLocator). Keys: pos=x,y,z rot=x,y,z(euler) scale=x,y,z|s active=false layer=N mat=<material asset>
    //        mesh=<mesh asset> radius= height= size=x,y,z center=x,y,z (colliders) intensity= (lights).
    //        Every named child goes into the root's ChildLocator (when it has one).
    //   layer <layer name>: <state> <state> ...        an animator layer and its states (the root's Animator)
    //   param <name>                                   an animator parameter
    // Material keys: shader=<name> and any property, e.g. _Color=r,g,b,a _Intensity=1 _MainTex=<texture asset>.
    // Mesh keys: bounds=cx,cy,cz,sx,sy,sz.
    public class AssetBundle : Object
    {
        class Entry
        {
            public string type, name;
            public Dictionary<string, string> keys = new Dictionary<string, string>();
            public List<string> body = new List<string>();
            public Object made;
        }

        readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();

        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.GetFullPath(path);
            // Loading the same path again returns the bundle already loaded here, whereas Unity
            // logs an error and returns null while that bundle is still loaded.
            if (loaded.TryGetValue(full, out var b) && b) return b;
            if (!File.Exists(full)) { Debug.Log("Unable to open archive file: " + path); return null; }
            b = new AssetBundle { name = Path.GetFileName(full) };
            Entry current = null;
            foreach (var raw in File.ReadAllLines(full))
            {
                string line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                if (line.Trim().Length == 0) continue;
                if (char.IsWhiteSpace(line[0]))
                {
                    current?.body.Add(line.Trim());
                    continue;
                }
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2) continue;
                current = new Entry { type = words[0], name = words[1] };
                foreach (var w in words.Skip(2)) { int eq = w.IndexOf('='); if (eq > 0) current.keys[w.Substring(0, eq)] = w.Substring(eq + 1); }
                b.entries[current.name] = current;
            }
            loaded[full] = b;
            return b;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        Object LoadAsset(string name, Type type)
        {
            if (name == null || !entries.TryGetValue(name, out var e)) return null;
            var made = Make(e);
            if (made != null && type.IsInstanceOfType(made)) return made;
            // A sprite's texture answers texture requests, as an imported sprite texture does.
            if (made is Sprite s && type.IsInstanceOfType(s.texture)) return s.texture;
            return null;
        }

        Object Make(Entry e)
        {
            if (e.made) return e.made;
            bool was = StandIn.World.loading;
            StandIn.World.loading = true;
            try { e.made = Build(e); }
            finally { StandIn.World.loading = was; }
            if (e.made) e.made.name = e.name;
            return e.made;
        }

        Object Build(Entry e)
        {
            switch (e.type)
            {
                case "GameObject": return BuildPrefab(e);
                case "Material": return BuildMaterial(e);
                case "Sprite":
                    {
                        var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = e.name };
                        return new Sprite { texture = tex };
                    }
                case "Texture": case "Texture2D": return new Texture2D(4, 4, TextureFormat.RGBA32, false);
                case "Shader": return Shader.Find(e.name);
                case "Mesh":
                    {
                        var m = new Mesh();
                        if (e.keys.TryGetValue("bounds", out var bs))
                        {
                            var f = Floats(bs);
                            if (f.Length >= 6) m.bounds = new Bounds(new Vector3(f[0], f[1], f[2]), new Vector3(f[3], f[4], f[5]));
                        }
                        else m.bounds = new Bounds(Vector3.zero, Vector3.one);
                        return m;
                    }
                default: throw new InvalidDataException($"{name}: unknown asset type {e.type} ({e.name})");
            }
        }

        Material BuildMaterial(Entry e)
        {
            var m = new Material(Shader.Find(e.keys.TryGetValue("shader", out var sh) ? sh : "Standard"));
            foreach (var kv in e.keys)
            {
                if (!kv.Key.StartsWith("_")) continue;
                var f = Floats(kv.Value);
                if (f.Length == 4) m.SetColor(kv.Key, new Color(f[0], f[1], f[2], f[3]));
                else if (f.Length == 3) m.SetColor(kv.Key, new Color(f[0], f[1], f[2], 1f));
                else if (f.Length == 1) m.SetFloat(kv.Key, f[0]);
                else m.SetTexture(kv.Key, LoadAsset<Texture>(kv.Value));
            }
            return m;
        }

        static AnimatorController BuildController(Entry e)
        {
            var c = new AnimatorController();
            foreach (var line in e.body)
            {
                if (line.StartsWith("layer "))
                {
                    int colon = line.IndexOf(':');
                    string layer = (colon < 0 ? line.Substring(6) : line.Substring(6, colon - 6)).Trim();
                    var states = new HashSet<int>();
                    if (colon >= 0)
                        foreach (var s in line.Substring(colon + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                            states.Add(Animator.StringToHash(s));
                    c.layerNames.Add(layer);
                    c.layerStates.Add(states);
                }
                else if (line.StartsWith("param "))
                {
                    c.parameters.Add(new AnimatorControllerParameter { name = line.Substring(6).Trim() });
                }
            }
            return c;
        }

        GameObject BuildPrefab(Entry e)
        {
            var root = new GameObject(e.name);
            var named = new List<Transform>();
            foreach (var line in e.body)
            {
                if (line.StartsWith("layer ") || line.StartsWith("param ")) continue;
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                Transform t = root.transform;
                if (words[0] != ".")
                    foreach (var part in words[0].Split('/'))
                    {
                        Transform next = null;
                        for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).name == part) { next = t.GetChild(i); break; }
                        if (!next)
                        {
                            next = new GameObject(part).transform;
                            next.SetParent(t, false);
                        }
                        t = next;
                    }
                if (t != root.transform && !named.Contains(t)) named.Add(t);
                var keys = new Dictionary<string, string>();
                foreach (var w in words.Skip(1))
                {
                    int eq = w.IndexOf('=');
                    if (eq > 0) { keys[w.Substring(0, eq)] = w.Substring(eq + 1); continue; }
                    var type = FindType(w);
                    if (type == null || !typeof(Component).IsAssignableFrom(type)) throw new InvalidDataException($"{name}: unknown component {w} on {e.name}/{words[0]}");
                    if (!t.GetComponent(type)) t.gameObject.AddComponent(type);
                }
                Configure(t, keys);
            }
            var animator = root.GetComponent<Animator>();
            if (animator && e.body.Any(l => l.StartsWith("layer ") || l.StartsWith("param "))) animator.controller = BuildController(e);
            var locator = root.GetComponent<global::ChildLocator>();
            if (locator)
                locator.transformPairs = named.Select(t => new global::ChildLocator.NameTransformPair { name = t.name, transform = t }).ToArray();
            return root;
        }

        void Configure(Transform t, Dictionary<string, string> keys)
        {
            foreach (var kv in keys)
            {
                var f = kv.Key == "mat" || kv.Key == "mesh" || kv.Key == "active" ? new float[0] : Floats(kv.Value);
                Vector3 v = f.Length >= 3 ? new Vector3(f[0], f[1], f[2]) : f.Length == 1 ? Vector3.one * f[0] : Vector3.zero;
                switch (kv.Key)
                {
                    case "pos": t.localPosition = v; break;
                    case "rot": t.localRotation = Quaternion.Euler(v.x, v.y, v.z); break;
                    case "scale": t.localScale = v; break;
                    case "layer": t.gameObject.layer = (int)f[0]; break;
                    case "active": t.gameObject.SetActive(kv.Value != "false"); break;
                    case "mat": foreach (var r in t.GetComponents<Renderer>()) r.sharedMaterial = LoadAsset<Material>(kv.Value); break;
                    case "mesh":
                        {
                            var mesh = LoadAsset<Mesh>(kv.Value);
                            var mf = t.GetComponent<MeshFilter>(); if (mf) mf.sharedMesh = mesh;
                            var sk = t.GetComponent<SkinnedMeshRenderer>(); if (sk) sk.sharedMesh = mesh;
                            var mc = t.GetComponent<MeshCollider>(); if (mc) mc.sharedMesh = mesh;
                            break;
                        }
                    case "radius":
                        { var s = t.GetComponent<SphereCollider>(); if (s) s.radius = f[0]; var c = t.GetComponent<CapsuleCollider>(); if (c) c.radius = f[0]; break; }
                    case "height": { var c = t.GetComponent<CapsuleCollider>(); if (c) c.height = f[0]; break; }
                    case "size": { var b = t.GetComponent<BoxCollider>(); if (b) b.size = v; break; }
                    case "center":
                        {
                            var b = t.GetComponent<BoxCollider>(); if (b) b.center = v;
                            var s = t.GetComponent<SphereCollider>(); if (s) s.center = v;
                            var c = t.GetComponent<CapsuleCollider>(); if (c) c.center = v;
                            break;
                        }
                    case "intensity": { var l = t.GetComponent<Light>(); if (l) l.intensity = f[0]; break; }
                    default: throw new InvalidDataException($"{name}: unknown key {kv.Key} on {t.name}");
                }
            }
        }

        static float[] Floats(string s)
        {
            var parts = s.Split(',');
            var f = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out f[i])) return new float[0];
            return f;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var t)) return t;
            string[] prefixes = { "UnityEngine.", "RoR2.", "RoR2.Projectile.", "" };
            foreach (var prefix in prefixes)
            {
                t = typeof(AssetBundle).Assembly.GetType(prefix + name);
                if (t != null) break;
            }
            if (t == null)
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException ex) { all = ex.Types.Where(x => x != null).ToArray(); }
                    t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name);
                    if (t != null) break;
                }
            return types[name] = t;
        }

        internal static Object Blank(Type type, string name)
        {
            Object made;
            bool was = StandIn.World.loading;
            StandIn.World.loading = true;
            try
            {
                if (type == typeof(GameObject) || type == typeof(Object)) made = new GameObject(name);
                else if (typeof(Component).IsAssignableFrom(type)) made = new GameObject(name).AddComponent(type);
                else if (type == typeof(Material)) made = new Material(Shader.Find("Standard"));
                else if (type == typeof(Shader)) made = Shader.Find(name);
                else if (type == typeof(Texture) || type == typeof(Texture2D)) made = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                else if (type == typeof(Sprite)) made = new Sprite { texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name } };
                else made = (Object)Activator.CreateInstance(type);
            }
            finally { StandIn.World.loading = was; }
            made.name = name;
            return made;
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        internal T result;
        /// <summary>
        /// The asset is already built when LoadAssetAsync returns, so this hands it back at once;
        /// unlike the Addressables handle, this struct has no IsDone, Status or Completed event.
        /// </summary>
        public T WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReferenceT<TObject> where TObject : Object
    {
        /// <summary>
        /// Only the GUID is kept; the Addressables AssetReferenceT can also load, release and
        /// validate its asset, which this stub cannot.
        /// </summary>
        internal string guid;
        public AssetReferenceT(string guid) { this.guid = guid; }
    }

    // The game's own assets are not here: each key gives a blank template named after it (the same object every time),
    // unless the host registered a builder for that key in StandIn.Vanilla.
    public static class Addressables
    {
        static readonly Dictionary<(string, Type), Object> made = new Dictionary<(string, Type), Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            string k = key?.ToString() ?? "";
            if (!made.TryGetValue((k, typeof(T)), out var o) || !o)
            {
                string name = k.Contains("/") || k.Contains(".") ? Path.GetFileNameWithoutExtension(k) : k;
                // A key with no builder still yields an object from AssetBundle.Blank, whereas
                // Addressables fails the operation with an InvalidKeyException for a key it does
                // not know.
                if (StandIn.Vanilla.builders.TryGetValue(k, out var build))
                {
                    bool was = StandIn.World.loading;
                    StandIn.World.loading = true;
                    try { o = build(); } finally { StandIn.World.loading = was; }
                    if (o && !(o is T)) o = null;
                    if (o) o.name = name;
                }
                else o = AssetBundle.Blank(typeof(T), name);
                made[(k, typeof(T))] = o;
            }
            return new AsyncOperationHandle<T> { result = o as T };
        }
    }
}

namespace StandIn
{
    // Builders for vanilla game assets that the host wants to exist with real content (key -> template).
    public static class Vanilla
    {
        public static readonly Dictionary<string, Func<UnityEngine.Object>> builders = new Dictionary<string, Func<UnityEngine.Object>>();
    }
}
