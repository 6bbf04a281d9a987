// Stand-in for the engine's object model: Object (null rule, Instantiate/Destroy), Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using StandIn;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    public class Object
    {
        static int lastId;
        internal int id = ++lastId;
        // dying: its OnDisable/OnDestroy are running; destroyed: gone.
        internal bool destroyed, dying;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        internal void NewId() => id = ++lastId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => id;

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T clone = Cloner.Clone(original, parent, true);
            Cloner.TransformOf(clone)?.SetPositionAndRotation(position, rotation);
            return clone;
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            Transform src = Cloner.TransformOf(original);
            Vector3 pos = src ? src.position : Vector3.zero; Quaternion rot = src ? src.rotation : Quaternion.identity;
            T clone = Cloner.Clone(original, parent, true);
            if (instantiateInWorldSpace) Cloner.TransformOf(clone)?.SetPositionAndRotation(pos, rot);
            return clone;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f || World.stepping) World.ScheduleDestroy(obj, t);
            else Lifecycle.DestroyNow(obj);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Lifecycle.DestroyNow(obj); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class Component : Object
    {
        internal GameObject go;
        // Lifecycle flags: registered with the world (live), Awake ran, OnEnable state, Start ran.
        internal bool registered, awoken, enabledState, started;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go is object ? go.name : base.name; set { if (go is object) go.name = value; else base.name = value; } }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool isActiveAndEnabled => enabledFlag && go is object && go.activeInHierarchy;
        public bool enabled
        {
            get => enabledFlag;
            set { if (enabledFlag == value) return; enabledFlag = value; if (go is object) Lifecycle.Sync(this); }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.Call(so, "Awake");
            return so;
        }
    }
}
