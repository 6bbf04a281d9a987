// Stand-in for R2API's TempVisualEffectAPI: a visual effect kept on every live body while its condition holds.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class TempVisualEffectAPI
    {
        private class Entry
        {
            public GameObject prefab;
            public Func<CharacterBody, bool> condition;
            public readonly Dictionary<CharacterBody, GameObject> shown = new Dictionary<CharacterBody, GameObject>();
        }

        private static readonly List<Entry> entries = new List<Entry>();
        private static bool hooked;

        /// <summary>
        /// useBestFitRadius and childLocatorOverride are ignored in this stub, so the effect is
        /// never scaled to the body's size or placed on a named child as R2API can do; it always
        /// spawns at the body's core position, parented to the body root.
        /// </summary>
        public static bool AddTemporaryVisualEffect(GameObject effectPrefab, Func<CharacterBody, bool> condition, bool useBestFitRadius = false, string childLocatorOverride = "")
        {
            if (!effectPrefab || condition == null) return false;
            entries.Add(new Entry { prefab = effectPrefab, condition = condition });
            if (!hooked)
            {
                hooked = true;
                StandIn.World.OnStep += Tick;
                StandIn.World.OnReset += () => { foreach (var e in entries) e.shown.Clear(); };
            }
            return true;
        }

        private static void Tick()
        {
            foreach (var e in entries)
            {
                foreach (var body in CharacterBody.readOnlyInstancesList)
                {
                    if (!body) continue;
                    bool want;
                    try { want = e.condition(body); } catch (Exception ex) { StandIn.Events.Log("error", "temporary visual effect condition: " + ex.Message); want = false; }
                    e.shown.TryGetValue(body, out var have);
                    if (want && !have)
                    {
                        var go = UnityEngine.Object.Instantiate(e.prefab, body.corePosition, Quaternion.identity);
                        go.transform.SetParent(body.transform, true);
                        e.shown[body] = go;
                        StandIn.Events.Log("effect", $"{e.prefab.name} on {body.name} (temporary)");
                    }
                    else if (!want && have)
                    {
                        UnityEngine.Object.Destroy(have);
                        e.shown.Remove(body);
                    }
                }
                var gone = new List<CharacterBody>();
                foreach (var kv in e.shown) if (!kv.Key) { if (kv.Value) UnityEngine.Object.Destroy(kv.Value); gone.Add(kv.Key); }
                foreach (var b in gone) e.shown.Remove(b);
            }
        }
    }
}
