// Stand-in for the game's catalogs (bodies, survivors, masters, effects, states, skills, unlockables, network sounds), built by StandIn.Game.LoadContent().
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex { Invalid = -1 }
    public enum NetworkSoundEventIndex { Invalid = -1 }
    public enum UnlockableIndex { None = -1 }
    public enum SurvivorIndex { None = -1 }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public UnlockableDef unlockableDef;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
        public bool hidden;
        public SurvivorIndex survivorIndex { get; set; } = SurvivorIndex.None;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
        public Sprite achievementIcon;
        public bool hidden;
        public UnlockableIndex index { get; set; } = UnlockableIndex.None;
    }

    public class EffectDef
    {
        public GameObject prefab;
        public string prefabName;
        public string spawnSoundEventName;
        public EffectIndex index { get; set; } = EffectIndex.Invalid;
        public EffectDef() { }
        public EffectDef(GameObject effectPrefab)
        {
            prefab = effectPrefab;
            prefabName = effectPrefab ? effectPrefab.name : null;
        }
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index { get; set; } = NetworkSoundEventIndex.Invalid;
    }

    public static class BodyCatalog
    {
        private static readonly List<GameObject> prefabs = new List<GameObject>();
        public static int bodyCount => prefabs.Count;

        internal static void Build(IEnumerable<GameObject> bodies)
        {
            prefabs.Clear();
            foreach (var p in bodies)
            {
                if (!p || prefabs.Contains(p)) continue;
                var b = p.GetComponent<CharacterBody>();
                if (b) b.bodyIndex = (BodyIndex)prefabs.Count;
                prefabs.Add(p);
            }
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            for (int i = 0; i < prefabs.Count; i++) if (prefabs[i].name == bodyName) return (BodyIndex)i;
            return BodyIndex.None;
        }
        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            if (!bodyObject) return BodyIndex.None;
            var b = bodyObject.GetComponent<CharacterBody>();
            if (b && b.bodyIndex != BodyIndex.None) return b.bodyIndex;
            return FindBodyIndex(bodyObject.name.Replace("(Clone)", ""));
        }
        public static GameObject GetBodyPrefab(BodyIndex bodyIndex) => (int)bodyIndex >= 0 && (int)bodyIndex < prefabs.Count ? prefabs[(int)bodyIndex] : null;
        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));
        public static string GetBodyName(BodyIndex bodyIndex) { var p = GetBodyPrefab(bodyIndex); return p ? p.name : null; }
    }

    public static class SurvivorCatalog
    {
        private static readonly List<SurvivorDef> defs = new List<SurvivorDef>();
        internal static void Build(IEnumerable<SurvivorDef> survivors)
        {
            defs.Clear();
            foreach (var d in survivors) if (d && !defs.Contains(d)) { d.survivorIndex = (SurvivorIndex)defs.Count; defs.Add(d); }
        }
        public static SurvivorDef FindSurvivorDefFromBody(GameObject bodyPrefab)
        {
            foreach (var d in defs) if (d.bodyPrefab == bodyPrefab) return d;
            return null;
        }
    }

    public static class MasterCatalog
    {
        private static readonly List<GameObject> prefabs = new List<GameObject>();
        public static IEnumerable<GameObject> allMasters => prefabs;
        internal static void Build(IEnumerable<GameObject> masters)
        {
            prefabs.Clear();
            foreach (var m in masters) if (m && !prefabs.Contains(m)) prefabs.Add(m);
        }
        public static GameObject FindMasterPrefab(string name)
        {
            foreach (var m in prefabs) if (m.name == name) return m;
            return null;
        }
    }

    public static class EffectCatalog
    {
        private static readonly List<EffectDef> defs = new List<EffectDef>();
        public static int effectCount => defs.Count;
        internal static void Build(IEnumerable<EffectDef> effects)
        {
            defs.Clear();
            foreach (var d in effects) if (d != null && d.prefab && !defs.Contains(d)) { d.index = (EffectIndex)defs.Count; defs.Add(d); }
        }
        public static EffectIndex FindEffectIndexFromPrefab(GameObject effectPrefab)
        {
            if (!effectPrefab) return EffectIndex.Invalid;
            for (int i = 0; i < defs.Count; i++) if (defs[i].prefab == effectPrefab) return (EffectIndex)i;
            return EffectIndex.Invalid;
        }
        public static EffectDef GetEffectDef(EffectIndex effectIndex) => (int)effectIndex >= 0 && (int)effectIndex < defs.Count ? defs[(int)effectIndex] : null;
    }

    public static class EntityStateCatalog
    {
        private static readonly List<Type> types = new List<Type>();
        public static IReadOnlyList<Type> stateTypes => types;
        internal static void Build(IEnumerable<Type> stateTypes)
        {
            types.Clear();
            foreach (var t in stateTypes) if (t != null && typeof(EntityState).IsAssignableFrom(t) && !types.Contains(t)) types.Add(t);
        }
        /// <summary>
        /// Only the parameterless constructor runs; the game's catalog also applies configured
        /// field values to the new state.
        /// </summary>
        public static EntityState InstantiateState(Type stateType) => stateType != null ? (EntityState)Activator.CreateInstance(stateType) : null;
        public static EntityState InstantiateState(SerializableEntityStateType serializableStateType) => InstantiateState(serializableStateType.stateType);
    }

    public static class SkillCatalog
    {
        private static readonly List<SkillDef> defs = new List<SkillDef>();
        private static readonly List<SkillFamily> families = new List<SkillFamily>();
        public static IEnumerable<SkillDef> allSkillDefs => defs;
        internal static void Build(IEnumerable<SkillDef> skillDefs, IEnumerable<SkillFamily> skillFamilies)
        {
            defs.Clear();
            families.Clear();
            foreach (var d in skillDefs) if (d && !defs.Contains(d)) defs.Add(d);
            foreach (var f in skillFamilies) if (f && !families.Contains(f)) families.Add(f);
        }
    }

    public static class UnlockableCatalog
    {
        private static readonly List<UnlockableDef> defs = new List<UnlockableDef>();
        public static int unlockableCount => defs.Count;
        internal static void Build(IEnumerable<UnlockableDef> unlockables)
        {
            defs.Clear();
            foreach (var d in unlockables) if (d && !defs.Contains(d)) { d.index = (UnlockableIndex)defs.Count; defs.Add(d); }
        }
        public static UnlockableDef GetUnlockableDef(string name)
        {
            foreach (var d in defs) if (d.cachedName == name) return d;
            return null;
        }
        public static UnlockableDef GetUnlockableDef(UnlockableIndex index) => (int)index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
    }

    public static class NetworkSoundEventCatalog
    {
        private static readonly List<NetworkSoundEventDef> defs = new List<NetworkSoundEventDef>();
        internal static void Build(IEnumerable<NetworkSoundEventDef> sounds)
        {
            defs.Clear();
            foreach (var d in sounds) if (d && !defs.Contains(d)) { d.index = (NetworkSoundEventIndex)defs.Count; defs.Add(d); }
        }
        public static NetworkSoundEventDef GetNetworkSoundEventDef(NetworkSoundEventIndex index) => (int)index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
        public static string GetEventNameFromNetworkSoundEventIndex(NetworkSoundEventIndex index) => GetNetworkSoundEventDef(index)?.eventName ?? "";
    }
}

namespace RoR2.Audio
{
    public static class EntitySoundManager
    {
        public static void EmitSoundServer(NetworkSoundEventIndex networkSoundEventIndex, GameObject gameObject)
        {
            // Only logs the event name and object; nothing is played or sent to clients, unlike
            // the game.
            StandIn.Events.Log("sound", NetworkSoundEventCatalog.GetEventNameFromNetworkSoundEventIndex(networkSoundEventIndex) + " on " + (gameObject ? gameObject.name : "?"));
        }
    }
}
