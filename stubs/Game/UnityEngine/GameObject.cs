// Stand-in for the engine's GameObject and Transform: hierarchy, components, active state, world/local poses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool liveRoot, activeFlag = true;
        Transform t;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            liveRoot = !World.loading;
            t = new Transform { go = this };
            components.Add(t);
            Lifecycle.Sync(t);
        }
        internal GameObject(Transform cloneTransform) { t = cloneTransform; }

        public Transform transform => t;
        /// <summary>
        /// Any int is stored as the layer here; Unity only accepts layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag here; Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        internal bool isLive => t.root.gameObject.liveRoot;

        public bool activeInHierarchy => activeFlag && (t.parentT is null || t.parentT.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            activeFlag = value;
            Lifecycle.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Lifecycle.Sync(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T x && !c.destroyed) return x; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in t.children.ToArray())
                foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in Tree(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var p = t; p is object; p = p.parent) { if (!p.gameObject.activeInHierarchy) continue; var c = p.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            Primitives.Build(g, type);
            return g;
        }
    }

    public enum Space { World, Self }

    internal static class Primitives
    {
        // Only the sphere's mesh (1 m across) and its collider are modelled.
        internal static void Build(GameObject g, PrimitiveType type)
        {
            var mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, Vector3.one) };
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>();
            // Capsule, cylinder, plane and quad get a BoxCollider here, whereas Unity gives the
            // capsule and cylinder a CapsuleCollider and the plane and quad a MeshCollider.
            if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
            else g.AddComponent<BoxCollider>();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        internal Transform parentT;
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        internal Transform() { }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var r = this; while (r.parentT is object) r = r.parentT; return r; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public bool IsChildOf(Transform p) { for (var x = this; x is object; x = x.parentT) if (x == p) return true; return false; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            for (var x = p; x is object; x = x.parentT) if (x == this) return;
            Vector3 wp = position, wscale = lossyScale; Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                if (p is object) { Vector3 ps = p.lossyScale; ls = new Vector3(Div(wscale.x, ps.x), Div(wscale.y, ps.y), Div(wscale.z, ps.z)); }
                else ls = wscale;
            }
            if (go is object) Lifecycle.SyncTree(go);
        }
        internal void DetachFromParent() { parentT?.children.Remove(this); parentT = null; }
        internal void AttachClone(Transform p) { parentT = p; p?.children.Add(this); }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = Quaternion.Normalize(value); }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Vector3 position
        {
            get => parentT is object ? parentT.TransformPoint(lp) : lp;
            set => lp = parentT is object ? parentT.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parentT is object ? parentT.rotation * lr : lr;
            set => lr = Quaternion.Normalize(parentT is object ? Quaternion.Inverse(parentT.rotation) * value : value);
        }
        public Vector3 lossyScale => parentT is object ? Vector3.Scale(parentT.lossyScale, ls) : ls;
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation) { position = this.position; rotation = this.rotation; }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lp + lr * Vector3.Scale(ls, p);
            return parentT is object ? parentT.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT is object) p = parentT.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = lr * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = lr * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                cur = cur.children.FirstOrDefault(c => c.name == part);
                if (cur is null) return null;
            }
            return cur;
        }
    }
}
