// Stand-in for the engine's message dispatch (Awake/OnEnable/.../OnDestroy), destruction and Instantiate's deep clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<string> reported = new HashSet<string>();

        internal static MethodInfo Find(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            methods[(type, message)] = m;
            return m;
        }

        // Calls a message by name; a fault is reported once per type+message+error and never rethrown.
        internal static void Call(Object target, string message)
        {
            MethodInfo m = Find(target.GetType(), message);
            if (m == null) return;
            // An exception thrown by the message is caught here and only logged through Report;
            // the caller never sees it.
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Report(target, message, e.InnerException ?? e); }
        }
        internal static void ClearReports() => reported.Clear();
        internal static void Report(object target, string message, Exception e)
        {
            string key = target.GetType().FullName + "." + message + ": " + e.GetType().Name + ": " + e.Message;
            // A fault with the same type, message, exception type and text is logged only the
            // first time until ClearReports runs; Unity logs an exception thrown from a message
            // every time it is thrown.
            if (!reported.Add(key)) return;
            string where = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim() ?? "";
            Events.Log("error", key + " " + where);
            if (!Events.print) Console.Error.WriteLine("[error] " + key + " " + where);
        }

        // Brings a component's lifecycle in line with its object's liveness, active state and enabled flag.
        internal static void Sync(Component c)
        {
            if (c.destroyed || c.dying || c.go is null) return;
            bool live = c.go.isLive, on = live && c.go.activeInHierarchy;
            if (live && !c.registered) { c.registered = true; World.Register(c); }
            if (!on)
            {
                if (c.enabledState) { c.enabledState = false; Call(c, "OnDisable"); }
                return;
            }
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                if (c.destroyed || !c.go.isLive || !c.go.activeInHierarchy) return;
            }
            bool en = !(c is Behaviour b) || b.enabledFlag;
            if (en && !c.enabledState) { c.enabledState = true; Call(c, "OnEnable"); }
            else if (!en && c.enabledState) { c.enabledState = false; Call(c, "OnDisable"); }
        }
        internal static void SyncTree(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var c in g.components.ToArray()) Sync(c);
            foreach (var child in g.transform.children.ToArray()) SyncTree(child.gameObject);
        }

        // As in the engine, an object is still whole inside its own OnDisable/OnDestroy; it is marked destroyed after.
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed || obj.dying) return;
            switch (obj)
            {
                case Transform tr: DestroyNow(tr.gameObject); break;
                case GameObject g:
                    g.transform.DetachFromParent();
                    var parts = new List<Object>();
                    Gather(g, parts);
                    foreach (var part in parts) if (part is Component c) Finish(c);
                    foreach (var part in parts) part.destroyed = true;
                    break;
                case Component c:
                    c.dying = true;
                    Finish(c);
                    c.destroyed = true;
                    c.go?.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }
        static void Gather(GameObject g, List<Object> parts)
        {
            if (g.destroyed || g.dying) return;
            g.dying = true;
            parts.Add(g);
            foreach (var c in g.components) if (!c.destroyed && !c.dying) { c.dying = true; parts.Add(c); }
            foreach (var child in g.transform.children.ToArray()) Gather(child.gameObject, parts);
        }
        static void Finish(Component c)
        {
            if (c.enabledState) { c.enabledState = false; Call(c, "OnDisable"); }
            if (c.awoken) Call(c, "OnDestroy");
        }
    }

    // Instantiate: a deep clone of the hierarchy; every component is MemberwiseClone'd, then references into the
    // source hierarchy (fields, arrays, lists, serializable structs/classes) are remapped to the clone's counterparts.
    internal static class Cloner
    {
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> engineTypes = new HashSet<Type> { typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        static readonly Dictionary<Type, bool> deepCache = new Dictionary<Type, bool>();

        internal static Transform TransformOf(Object o) => o is GameObject g ? g.transform : o is Component c ? c.transform : null;

        internal static T Clone<T>(T original, Transform parent, bool live) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            Transform src = TransformOf(original);
            if (src is null)
            {
                // MemberwiseClone copies every field, private and non-serialized ones included;
                // Unity's Instantiate carries over only serialized fields, and the rest keep the
                // values the new instance starts with.
                var copy = (Object)memberwiseClone.Invoke(original, null);
                copy.NewId(); copy.destroyed = false;
                var single = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                RemapFields(copy, single, 0);
                if (copy is ScriptableObject) Lifecycle.Call(copy, "Awake");
                return (T)copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(src.gameObject, map);
            root.name = src.gameObject.name + "(Clone)";
            root.liveRoot = live;
            root.transform.AttachClone(parent);
            foreach (var pair in map.ToArray()) RemapFields(pair.Value, map, 0);
            Lifecycle.SyncTree(root);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject g, Dictionary<object, object> map)
        {
            var tr = (Transform)memberwiseClone.Invoke(g.transform, null);
            tr.children = new List<Transform>(); tr.parentT = null;
            var copy = new GameObject(tr) { name = g.name, layer = g.layer, tag = g.tag, activeFlag = g.activeFlag, hideFlags = g.hideFlags };
            map[g] = copy;
            foreach (var c in g.components)
            {
                if (c.destroyed) continue;
                // Every field of each component is copied here, non-serialized ones included,
                // before the remap; in Unity only serialized fields reach the clone, so
                // runtime-only state would not be carried over there.
                var cc = c == g.transform ? tr : (Component)memberwiseClone.Invoke(c, null);
                cc.NewId(); cc.go = copy; cc.awoken = cc.enabledState = cc.started = cc.registered = false;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in g.transform.children)
            {
                if (child.destroyed) continue;
                var cg = CopyTree(child.gameObject, map);
                cg.transform.AttachClone(copy.transform);
            }
            return copy;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!engineTypes.Contains(fi.DeclaringType) && NeedsRemap(fi.FieldType)) list.Add(fi);
            return fieldCache[type] = list.ToArray();
        }

        // Whether a value of this type may hold references that must be remapped or copied.
        static bool NeedsRemap(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (deepCache.TryGetValue(t, out var r)) return r;
            deepCache[t] = false;
            if (!t.IsValueType) r = true;
            else r = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => NeedsRemap(f.FieldType));
            return deepCache[t] = r;
        }

        static void RemapFields(object target, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(target.GetType()))
            {
                object v = f.GetValue(target);
                object nv = Remap(v, map, depth);
                if (!ReferenceEquals(v, nv) || f.FieldType.IsValueType) f.SetValue(target, nv);
            }
        }

        static object Remap(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
            Type t = v.GetType();
            // Nesting deeper than this is left shared with the source rather than copied or
            // remapped.
            if (!NeedsRemap(t) || depth > 6) return v;
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                if (NeedsRemap(t.GetElementType()))
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic")
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var src = (IList)v; var copy = (IList)Activator.CreateInstance(t, src.Count);
                    bool deep = NeedsRemap(t.GetGenericArguments()[0]);
                    foreach (var e in src) copy.Add(deep ? Remap(e, map, depth + 1) : e);
                    return copy;
                }
                // These collections are copied shallowly, and references to source objects inside
                // them are not remapped; Unity does not serialize dictionaries, hash sets or
                // queues, so its Instantiate does not carry their contents over at all.
                if (def == typeof(Dictionary<,>) || def == typeof(HashSet<>) || def == typeof(Queue<>)) return Activator.CreateInstance(t, v);
                return v;
            }
            if (t.IsValueType)
            {
                object boxed = memberwiseClone.Invoke(v, null);
                RemapFields(boxed, map, depth + 1);
                return boxed;
            }
            if (t.IsSerializable && !(v is IEnumerable))
            {
                if (map.TryGetValue(v, out var done)) return done;
                object copy = memberwiseClone.Invoke(v, null);
                map[v] = copy;
                RemapFields(copy, map, depth + 1);
                return copy;
            }
            return v;
        }

        sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }
}
