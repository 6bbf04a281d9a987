// Stand-in host loop: fixed steps that drive component messages, delayed destroys, key input and the event log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class World
    {
        public const int Seed = 12345;
        // While true, new GameObjects are templates (content loading): they never get messages.
        public static bool loading;
        public static bool stepping { get; private set; }
        static double clock;
        // Raised once per step, after the FixedUpdate phase and before Update.
        public static event Action OnStep;
        // Raised by Reset after every live object is gone.
        public static event Action OnReset;

        // Live components (of live objects, active or not), sorted by execution order (stable).
        internal static readonly List<Component> liveComponents = new List<Component>();
        static readonly List<int> orders = new List<int>();
        static readonly Dictionary<Type, int> orderCache = new Dictionary<Type, int>();
        static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();

        static int OrderOf(Type t)
        {
            if (orderCache.TryGetValue(t, out int o)) return o;
            var a = (DefaultExecutionOrder)t.GetCustomAttribute(typeof(DefaultExecutionOrder), true);
            return orderCache[t] = a?.order ?? 0;
        }
        internal static void Register(Component c)
        {
            int o = OrderOf(c.GetType()), i = orders.Count;
            while (i > 0 && orders[i - 1] > o) i--;
            liveComponents.Insert(i, c); orders.Insert(i, o);
        }
        internal static void ScheduleDestroy(Object obj, float t) => pendingDestroys.Add((obj, Time.time + t));

        // A deep clone like Instantiate, but the caller picks live (scene) or template (prefab).
        public static T Clone<T>(T original, bool live) where T : Object => Cloner.Clone(original, null, live);

        /// <summary>
        /// Each step runs exactly one FixedUpdate phase and one Update phase, and Time.deltaTime is
        /// set to Time.fixedDeltaTime. Unity instead runs zero or more fixed steps per frame, and
        /// its deltaTime follows the real frame time.
        /// </summary>
        public static void Step()
        {
            if (stepping) throw new InvalidOperationException("World.Step is not re-entrant");
            stepping = true;
            try
            {
                float dt = Time.fixedDeltaTime;
                Time.deltaTime = dt;
                clock += dt;
                Time.time = (float)clock;
                Time.frameCount++;
                var snapshot = liveComponents.ToArray();
                foreach (var c in snapshot) if (!c.started) Tick(c, null);
                foreach (var c in snapshot) Tick(c, "FixedUpdate");
                if (OnStep != null)
                    foreach (Action h in OnStep.GetInvocationList())
                        try { h(); } catch (Exception e) { Lifecycle.Report(h.Target ?? h.Method.DeclaringType, "OnStep:" + h.Method.Name, e); }
                foreach (var c in snapshot) Tick(c, "Update");
                foreach (var c in snapshot) Tick(c, "LateUpdate");
                for (int pass = 0; pass < 10; pass++)
                {
                    var due = pendingDestroys.Where(p => p.due <= Time.time + 1E-05f).ToList();
                    if (due.Count == 0) break;
                    pendingDestroys.RemoveAll(p => p.due <= Time.time + 1E-05f);
                    foreach (var p in due) Lifecycle.DestroyNow(p.obj);
                }
                Compact();
                Keys.EndStep();
            }
            finally { stepping = false; }
        }

        static void Tick(Component c, string message)
        {
            if (c.destroyed || !c.enabledState) return;
            if (!c.started)
            {
                c.started = true;
                Lifecycle.Call(c, "Start");
                if (c.destroyed || !c.enabledState) return;
            }
            if (message != null) Lifecycle.Call(c, message);
        }

        static void Compact()
        {
            for (int i = liveComponents.Count - 1; i >= 0; i--)
                if (liveComponents[i].destroyed) { liveComponents.RemoveAt(i); orders.RemoveAt(i); }
        }

        public static void Run(float seconds)
        {
            int steps = Mathf.RoundToInt(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++) Step();
        }

        // Destroys every live object, clears pending destroys, keys and reported faults, reseeds Random, rewinds the clock.
        public static void Reset()
        {
            foreach (var c in liveComponents.ToArray())
                if (!c.destroyed && c.gameObject && c.gameObject.isLive) Lifecycle.DestroyNow(c.transform.root.gameObject);
            Compact();
            pendingDestroys.Clear();
            Keys.Clear();
            Lifecycle.ClearReports();
            UnityEngine.Random.Reseed(Seed);
            clock = 0; Time.time = 0f; Time.frameCount = 0; Time.deltaTime = Time.fixedDeltaTime;
            if (OnReset != null)
                foreach (Action h in OnReset.GetInvocationList())
                    try { h(); } catch (Exception e) { Lifecycle.Report(h.Target ?? h.Method.DeclaringType, "OnReset:" + h.Method.Name, e); }
        }
    }

    // The host's keyboard: Press/Release drive Input.GetKey/GetKeyDown/GetKeyUp.
    public static class Keys
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) => held.Remove(key);
        internal static void EndStep() => down.Clear();
        internal static void Clear() { held.Clear(); EndStep(); }
    }

    // The event log tests read: one line per notable event, "[kind] text".
    public static class Events
    {
        public static bool print;
        public static readonly List<string> lines = new List<string>();
        public static void Log(string kind, string text)
        {
            string line = "[" + kind + "] " + text;
            lines.Add(line);
            if (print) Console.WriteLine(line);
        }
        public static void Clear() => lines.Clear();
    }
}
