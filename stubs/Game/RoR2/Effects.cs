// Stand-in for the game's effects: EffectManager spawning live effect clones, EffectData/EffectComponent, VFX attributes, timers, shakes.
using System;
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Color32 color = new Color32(255, 255, 255, 255);
        public Vector3 start;
        public uint genericUInt;
        public float genericFloat;
        public GameObject rootObject;
        public EffectData Clone() => (EffectData)MemberwiseClone();
        public override string ToString() => $"origin {origin}, scale {scale}";
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool positionAtReferencedTransform;
        public bool parentToReferencedTransform;
        public bool applyScale;
        public string soundName;

        private void Start()
        {
            if (effectData == null) return;
            var referenced = effectData.rootObject ? effectData.rootObject.transform : null;
            if (referenced)
            {
                if (parentToReferencedTransform) transform.SetParent(referenced, true);
                if (positionAtReferencedTransform) { transform.position = referenced.position; transform.rotation = referenced.rotation; }
            }
            if (applyScale)
            {
                float s = effectData.scale;
                transform.localScale = new Vector3(s, s, s);
            }
            // The sound name is only logged, not played as in the game.
            if (!string.IsNullOrEmpty(soundName)) StandIn.Events.Log("sound", soundName + " at " + transform.position);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public VFXPriority vfxPriority;
        public bool DoNotPool;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;
        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    [Serializable]
    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration;
        public float radius;
        public bool amplitudeTimeDecay = true;
        public bool shakeOnStart;
        private float age;

        private void Start()
        {
            // Only logs the shake; no camera is shaken, unlike the game, which shakes cameras
            // within the radius.
            if (shakeOnStart) StandIn.Events.Log("shake", $"amplitude {wave.amplitude} for {duration}s radius {radius} at {transform.position}");
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(this);
        }

        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool amplitudeTimeDecay)
        {
            var go = new GameObject("ShakeEmitter");
            go.transform.position = position;
            var shake = go.AddComponent<ShakeEmitter>();
            shake.wave = wave;
            shake.duration = duration;
            shake.radius = radius;
            shake.amplitudeTimeDecay = amplitudeTimeDecay;
            Destroy(go, duration);
            StandIn.Events.Log("shake", $"amplitude {wave.amplitude} for {duration}s radius {radius} at {position}");
            return shake;
        }
    }

    public static class EffectManager
    {
        /// <summary>
        /// transmit is ignored: effects spawn only locally, while the game sends them to clients
        /// when transmit is set on the server.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            var index = EffectCatalog.FindEffectIndexFromPrefab(effectPrefab);
            if (index == EffectIndex.Invalid)
            {
                if (effectPrefab) StandIn.Events.Log("error", "SpawnEffect: effect prefab '" + effectPrefab.name + "' is not registered in the EffectCatalog");
                return;
            }
            SpawnEffect(index, effectData, transmit);
        }

        public static void SpawnEffect(EffectIndex effectIndex, EffectData effectData, bool transmit)
        {
            var def = EffectCatalog.GetEffectDef(effectIndex);
            if (def == null || !def.prefab || effectData == null) return;
            var data = effectData.Clone();
            var go = UnityEngine.Object.Instantiate(def.prefab, data.origin, data.rotation);
            var component = go.GetComponent<EffectComponent>();
            if (component) component.effectData = data;
            StandIn.Events.Log("effect", $"{def.prefabName} at {data.origin} scale {data.scale}");
            if (!string.IsNullOrEmpty(def.spawnSoundEventName)) StandIn.Events.Log("sound", def.spawnSoundEventName + " at " + data.origin);
        }

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!obj) return;
            var locator = obj.GetComponent<ModelLocator>();
            var model = locator ? locator.modelTransform : null;
            var children = model ? model.GetComponent<ChildLocator>() : null;
            var muzzle = children ? children.FindChild(muzzleName) : null;
            var at = muzzle ? muzzle : obj.transform;
            SpawnEffect(effectPrefab, new EffectData { origin = at.position, rotation = at.rotation, rootObject = obj }, transmit);
        }

        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 soundPosition, bool transmit)
        {
            if (soundEventIndex == NetworkSoundEventIndex.Invalid) return;
            // Only logs the sound name; the game plays it.
            StandIn.Events.Log("sound", NetworkSoundEventCatalog.GetEventNameFromNetworkSoundEventIndex(soundEventIndex) + " at " + soundPosition);
        }
    }
}
