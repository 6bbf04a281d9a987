// Stand-in for KizunaMod's Valley of the End scene: actor registry, actor base and a plain scripted stage.
using System;
using System.Collections.Generic;
using RoR2;
using StandIn;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaValley
    {
        static readonly Dictionary<(string key, bool side), Func<KizunaValleyActor>> actors = new Dictionary<(string, bool), Func<KizunaValleyActor>>();

        public static void Register(string key, bool side, Func<KizunaValleyActor> factory) => actors[(key, side)] = factory;

        // Host entry: plays the registered actor's part of the Valley scene at a point (formed at 0 s,
        // meets at 1 s, holds until 3 s, bursts at 3 s, gone at 4 s). Null when nothing is registered.
        public static KizunaValleyStage Play(string key, bool side, Vector3 at)
        {
            if (!actors.TryGetValue((key, side), out var make)) return null;
            var stage = new GameObject("KizunaValleyStage").AddComponent<KizunaValleyStage>();
            stage.transform.position = at;
            stage.actor = make();
            stage.actor.stage = stage;
            Events.Log("kizuna", $"valley {key} ({(side ? "right" : "left")}) at {at}");
            return stage;
        }
    }

    // The running Valley stage: its character scale and the core where the two jutsu meet.
    public class KizunaValleyStage : MonoBehaviour
    {
        internal KizunaValleyActor actor;
        float time = -1f;

        public float CharacterScale { get; internal set; } = 1f;
        public Vector3 Core => transform.position + Vector3.up * 1.2f * CharacterScale;

        void FixedUpdate()
        {
            float last = time;
            time = last < 0f ? 0f : time + Time.fixedDeltaTime;
            actor.Step(last, time);
            if (time >= 4f) Destroy(gameObject);
        }

        void OnDestroy() => actor?.Clear();
    }

    public abstract class KizunaValleyActor
    {
        protected string handChild;
        protected GameObject jutsuPrefab;
        protected float jutsuScale = 1f, jutsuGrowth;
        protected Color glow = Color.white;
        protected internal KizunaValleyStage stage { get; internal set; }

        GameObject model, jutsu;

        protected abstract GameObject MakeModel();
        protected virtual void Formed() { }
        protected virtual void Met() { }
        protected virtual void Holding(float share) { }
        protected virtual void Burst() { }
        protected virtual void Puff(Vector3 at, float size) { }

        internal void Step(float last, float now)
        {
            if (last < 0f)
            {
                model = MakeModel();
                if (model) model.transform.position = stage.transform.position - Vector3.forward * 1.5f * stage.CharacterScale;
                if (jutsuPrefab)
                {
                    jutsu = UnityEngine.Object.Instantiate(jutsuPrefab, Hand(), Quaternion.identity);
                    jutsu.transform.localScale = Vector3.one * jutsuScale;
                }
                Formed();
                return;
            }
            if (last < 1f && now >= 1f) Met();
            if (now >= 1f && now < 3f)
            {
                float share = (now - 1f) / 2f;
                if (jutsu)
                {
                    jutsu.transform.position = Hand();
                    jutsu.transform.localScale = Vector3.one * jutsuScale * (1f + jutsuGrowth * share);
                }
                Holding(share);
            }
            if (last < 3f && now >= 3f)
            {
                Burst();
                Puff(stage.Core + Vector3.forward * stage.CharacterScale, 0.5f);
            }
        }

        internal void Clear()
        {
            if (jutsu) UnityEngine.Object.Destroy(jutsu);
            if (model) UnityEngine.Object.Destroy(model);
        }

        // A live copy of the body prefab's model, without components of the named type.
        protected GameObject ModelOf(GameObject bodyPrefab, string strip)
        {
            if (!bodyPrefab) return new GameObject("KizunaValleyModel");
            ModelLocator locator = bodyPrefab.GetComponent<ModelLocator>();
            GameObject source = locator && locator.modelTransform ? locator.modelTransform.gameObject : bodyPrefab;
            GameObject copy = UnityEngine.Object.Instantiate(source);
            foreach (Component c in copy.GetComponentsInChildren<Component>(true))
                if (c && c.GetType().Name == strip) UnityEngine.Object.Destroy(c);
            return copy;
        }

        protected void Sound(string name) => Util.PlaySound(name, model ? model : stage.gameObject);

        protected Vector3 Hand()
        {
            ChildLocator locator = model ? model.GetComponentInChildren<ChildLocator>() : null;
            Transform hand = locator && handChild != null ? locator.FindChild(handChild) : null;
            if (hand) return hand.position;
            return (model ? model.transform.position : stage.transform.position) + Vector3.up * stage.CharacterScale;
        }

        protected void Effect(GameObject prefab, Vector3 at, float scale)
        {
            if (prefab) EffectManager.SpawnEffect(prefab, new EffectData { origin = at, scale = scale }, false);
        }
    }
}
