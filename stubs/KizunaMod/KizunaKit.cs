// Stand-in for KizunaMod's small helpers: body queries, ally gifts, the item tier and the expansion.
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.ExpansionManagement;
using StandIn;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaKit
    {
        public static bool Alive(CharacterBody body) => body && body.healthComponent && body.healthComponent.alive;

        // Live enemies of ally's team whose core is within radius of center, nearest first.
        public static IEnumerable<CharacterBody> Enemies(CharacterBody ally, Vector3 center, float radius)
        {
            TeamIndex team = Kizuna.TeamOf(ally);
            return CharacterBody.readOnlyInstancesList
                .Where(b => Alive(b) && b != ally && Kizuna.TeamOf(b) != team && (b.corePosition - center).sqrMagnitude <= radius * radius)
                .OrderBy(b => (b.corePosition - center).sqrMagnitude).ToList();
        }
    }

    public static class KizunaGifts
    {
        // receiver -> (giver, until fixed time)
        static readonly Dictionary<CharacterBody, (CharacterBody giver, float until)> gifts = new Dictionary<CharacterBody, (CharacterBody, float)>();

        // A character of its own (a player or a master of its own), not a minion.
        public static bool IsPerson(CharacterBody body)
        {
            if (!KizunaKit.Alive(body)) return false;
            if (body.isPlayerControlled) return true;
            CharacterMaster master = body.master;
            return master && !(master.minionOwnership && master.minionOwnership.ownerMaster);
        }

        // Live allies (same team, people) other than the giver, within range of the giver.
        public static IEnumerable<CharacterBody> Receivers(CharacterBody giver, float range)
        {
            if (!giver) return new List<CharacterBody>();
            TeamIndex team = Kizuna.TeamOf(giver);
            return CharacterBody.readOnlyInstancesList
                .Where(b => b != giver && IsPerson(b) && Kizuna.TeamOf(b) == team && (b.corePosition - giver.corePosition).sqrMagnitude <= range * range)
                .ToList();
        }

        public static void Give(CharacterBody giver, CharacterBody receiver, float seconds)
        {
            if (!receiver) return;
            gifts[receiver] = (giver, Time.fixedTime + seconds);
            Events.Log("kizuna", $"gift {Kizuna.NameOf(giver) ?? "none"} -> {Kizuna.NameOf(receiver)} for {seconds}s");
            Kizuna.Flare(receiver);
        }
    }

    public static class KizunaExpansion
    {
        static ExpansionDef made;

        public static ExpansionDef def
        {
            get
            {
                if (!made)
                {
                    made = ScriptableObject.CreateInstance<ExpansionDef>();
                    made.name = "KizunaExpansion";
                }
                return made;
            }
        }
    }
}

namespace KizunaMod.Ichiraku
{
    public static class KizunaTier
    {
        static readonly List<ItemDef> items = new List<ItemDef>();

        // The item joins KizunaMod's tier (recorded; the stand-in has no tier of its own).
        public static void Assign(ItemDef def)
        {
            if (!def || items.Contains(def)) return;
            items.Add(def);
            Events.Log("kizuna", $"tier: {def.name}");
        }
    }
}
