// Stand-in for the game's buffs and items: definitions, indices, catalog lookups (filled by StandIn.Game.LoadContent), inventory.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect }

    public partial class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex { get; internal set; } = BuffIndex.None;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
        public EliteDef eliteDef;
        public Sprite iconSprite;
    }

    public partial class EliteDef : ScriptableObject { }

    public partial class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex { get; internal set; } = ItemIndex.None;
        public string nameToken = "", pickupToken = "", descriptionToken = "", loreToken = "";
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public bool canRemove = true;
        public bool hidden;
        public ItemTag[] tags = Array.Empty<ItemTag>();
        public ExpansionManagement.ExpansionDef requiredExpansion;
    }

    public static partial class BuffCatalog
    {
        static BuffDef[] defs = Array.Empty<BuffDef>();
        public static int buffCount => defs.Length;
        public static void SetBuffDefs(BuffDef[] newBuffDefs) => defs = Indexed(defs, newBuffDefs, (d, i) => d.buffIndex = (BuffIndex)i);

        // Both catalogs index their defs (each once) in name order; the old ones lose their index (-1).
        internal static T[] Indexed<T>(T[] old, T[] incoming, Action<T, int> setIndex) where T : ScriptableObject
        {
            foreach (var d in old) if (d) setIndex(d, -1);
            var list = new List<T>();
            foreach (var d in incoming ?? Array.Empty<T>()) if (d && !list.Contains(d)) list.Add(d);
            list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
            for (int i = 0; i < list.Count; i++) setIndex(list[i], i);
            return list.ToArray();
        }
        public static BuffDef GetBuffDef(BuffIndex buffIndex) => (int)buffIndex >= 0 && (int)buffIndex < defs.Length ? defs[(int)buffIndex] : null;
        public static BuffIndex FindBuffIndex(string buffName)
        {
            foreach (var d in defs) if (d && d.name == buffName) return d.buffIndex;
            return BuffIndex.None;
        }
    }

    public static partial class ItemCatalog
    {
        static ItemDef[] defs = Array.Empty<ItemDef>();
        public static void SetItemDefs(ItemDef[] newItemDefs) => defs = BuffCatalog.Indexed(defs, newItemDefs, (d, i) => d.itemIndex = (ItemIndex)i);
        public static ItemDef GetItemDef(ItemIndex itemIndex) => (int)itemIndex >= 0 && (int)itemIndex < defs.Length ? defs[(int)itemIndex] : null;
        public static ItemIndex FindItemIndex(string itemName)
        {
            foreach (var d in defs) if (d && d.name == itemName) return d.itemIndex;
            return ItemIndex.None;
        }
    }

    public partial class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();

        public int GetItemCount(ItemDef itemDef) => itemDef && items.TryGetValue(itemDef, out int n) ? n : 0;
        public int GetItemCountEffective(ItemDef itemDef) => GetItemCount(itemDef);

        /// <summary>
        /// This stub changes the item count on any side, with no server check. In the game,
        /// GiveItem is server-only.
        /// </summary>
        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            if (!itemDef || count == 0) return;
            int n = Mathf.Max(0, GetItemCount(itemDef) + count);
            if (n > 0) items[itemDef] = n; else items.Remove(itemDef);
            StandIn.Events.Log("item", $"{name} {(count > 0 ? "+" : "")}{count} {itemDef.name} (now {n})");
            var master = GetComponent<CharacterMaster>();
            var body = master ? master.GetBody() : GetComponent<CharacterBody>();
            if (body) body.OnInventoryChanged();
        }
    }
}

namespace RoR2.ExpansionManagement
{
    public partial class ExpansionDef : ScriptableObject { }
}
