// Stand-in for KizunaMod's shared entrance: registry, a plain scripted scene and the actor base.
using System;
using System.Collections.Generic;
using RoR2;
using StandIn;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaEntrance
    {
        static readonly Dictionary<string, (Type intro, Func<KizunaEntranceActor> factory)> entries = new Dictionary<string, (Type, Func<KizunaEntranceActor>)>();
        static readonly HashSet<string> expected = new HashSet<string>();
        internal static readonly List<KizunaEntranceScene> scenes = new List<KizunaEntranceScene>();

        public static void Register(string bodyName, Type introState, Func<KizunaEntranceActor> actorFactory) =>
            entries[bodyName] = (introState, actorFactory);

        // Host entry: the next intro of this body awaits a partner's shared entrance (as when partners spawn together).
        public static void Expect(string bodyName) => expected.Add(bodyName);

        public static bool Awaited(CharacterBody body) =>
            body && expected.Contains(Kizuna.NameOf(body)) && entries.ContainsKey(Kizuna.NameOf(body));

        // The body is ready: the awaited scene starts with it.
        public static void Ready(CharacterBody body)
        {
            if (!Awaited(body)) return;
            string name = Kizuna.NameOf(body);
            expected.Remove(name);
            KizunaEntranceActor actor = entries[name].factory?.Invoke();
            if (actor == null) return;
            var scene = new GameObject("KizunaEntranceScene").AddComponent<KizunaEntranceScene>();
            Vector3 facing = Kizuna.Level(body.transform.forward, Vector3.forward);
            scene.right = Vector3.Cross(Vector3.up, facing).normalized;
            scene.sasukeMark = body.footPosition;
            scene.clash = body.footPosition - scene.right * 6f + Vector3.up * 17f;
            actor.body = body;
            actor.scene = scene;
            scene.actors.Add(actor);
            scenes.Add(scene);
            Events.Log("kizuna", $"entrance scene starts with {name}");
            actor.Begin();
        }

        public static KizunaEntranceScene Scene(CharacterBody body)
        {
            scenes.RemoveAll(s => !s);
            return body ? scenes.Find(s => s.actors.Exists(a => a.body == body)) : null;
        }
    }

    // The running shared scene; every actor in it is filmed. It lasts 7.5 s.
    public class KizunaEntranceScene : MonoBehaviour
    {
        const float length = 7.5f;
        public float time;
        public Vector3 clash, sasukeMark, right;
        internal readonly List<KizunaEntranceActor> actors = new List<KizunaEntranceActor>();
        bool ended;

        public bool Watching(CharacterBody body) => body && actors.Exists(a => a.body == body);

        void Update()
        {
            time += Time.deltaTime;
            foreach (var actor in actors.ToArray()) actor.Tick(time);
            if (time >= length) Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (ended) return;
            ended = true;
            foreach (var actor in actors) actor.End();
            Events.Log("kizuna", "entrance scene ends");
        }
    }

    public abstract class KizunaEntranceActor
    {
        public CharacterBody body;
        public KizunaEntranceScene scene;

        // True once, when the scene's time first reaches `time`.
        protected bool Passed(ref bool flag, float time)
        {
            if (flag || !scene || scene.time < time) return false;
            flag = true;
            return true;
        }

        public virtual void Begin() { }
        public virtual void Tick(float time) { }
        public virtual void End() { }
    }
}
