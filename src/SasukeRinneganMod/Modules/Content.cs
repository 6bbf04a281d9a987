using System;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace SasukeRinneganMod.Modules
{
    // Everything the mod adds goes into this one content pack; the plugin registers it with the game.
    public static class Content
    {
        public static readonly ContentPack pack = new ContentPack { identifier = "com.Quanenia.SasukeRinnegan" };

        // The same thing added twice (a state registered by two features) goes in once.
        private static readonly HashSet<object> added = new HashSet<object>();

        private static bool First(object thing)
        {
            return thing != null && added.Add(thing);
        }

        public static void AddCharacterBodyPrefab(GameObject bodyPrefab)
        {
            if (First(bodyPrefab)) pack.bodyPrefabs.Add(new[] { bodyPrefab });
        }

        internal static void AddMasterPrefab(GameObject masterPrefab)
        {
            if (First(masterPrefab)) pack.masterPrefabs.Add(new[] { masterPrefab });
        }

        public static void AddProjectilePrefab(GameObject projectilePrefab)
        {
            if (First(projectilePrefab)) pack.projectilePrefabs.Add(new[] { projectilePrefab });
        }

        internal static void AddSurvivorDef(SurvivorDef survivorDef)
        {
            if (First(survivorDef)) pack.survivorDefs.Add(new[] { survivorDef });
        }

        public static void AddEntityState(Type stateType)
        {
            if (First(stateType)) pack.entityStateTypes.Add(new[] { stateType });
        }

        internal static void AddSkillDef(SkillDef skillDef)
        {
            if (First(skillDef)) pack.skillDefs.Add(new[] { skillDef });
        }

        internal static void AddSkillFamily(SkillFamily skillFamily)
        {
            if (First(skillFamily)) pack.skillFamilies.Add(new[] { skillFamily });
        }

        public static void AddItemDef(ItemDef itemDef)
        {
            if (First(itemDef)) pack.itemDefs.Add(new[] { itemDef });
        }

        // The fourth flag must stay canStack: the Ogi gauge keeps its value in the stack count.
        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.eliteDef = null;
            buffDef.iconSprite = buffIcon;

            if (First(buffDef)) pack.buffDefs.Add(new[] { buffDef });
            return buffDef;
        }

        public static void CreateAndAddEffectDef(GameObject effectPrefab)
        {
            if (First(effectPrefab)) pack.effectDefs.Add(new[] { new EffectDef(effectPrefab) });
        }

        // (the name keeps its old spelling; every caller uses it)
        public static UnlockableDef CreateAndAddUnlockbleDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;

            if (First(unlockableDef)) pack.unlockableDefs.Add(new[] { unlockableDef });
            return unlockableDef;
        }

        // A sound event the server plays for everyone: read its index once the catalog is built.
        public static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            NetworkSoundEventDef sound = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            sound.name = eventName;
            sound.eventName = eventName;

            if (First(sound)) pack.networkSoundEventDefs.Add(new[] { sound });
            return sound;
        }
    }
}
