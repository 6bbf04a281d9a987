// Stand-in for the game's content registration: ContentPack, content pack providers, ContentManager.
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly Func<T, string> nameOf;
        public NamedAssetCollection(Func<T, string> nameOf) { this.nameOf = nameOf; }
        public int Length => items.Count;
        public int Count => items.Count;
        public T this[int i] => items[i];
        public void Add(T[] newItems) { if (newItems != null) foreach (var x in newItems) if (x != null && !items.Contains(x)) items.Add(x); }
        public void Add(T item) => Add(new[] { item });
        public T Find(string name) { foreach (var x in items) if (nameOf(x) == name) return x; return default; }
        public T[] ToArray() => items.ToArray();
        public void Clear() => items.Clear();
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        private static string ObjName(UnityEngine.Object o) => o ? o.name : null;
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(ObjName);
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>(ObjName);
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>(ObjName);
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>(ObjName);
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>(ObjName);
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>(ObjName);
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>(ObjName);
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>(t => t?.FullName);
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>(ObjName);
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>(ObjName);
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>(d => d?.prefabName);
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>(ObjName);

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.Add(src.bodyPrefabs.ToArray());
            dest.masterPrefabs.Add(src.masterPrefabs.ToArray());
            dest.projectilePrefabs.Add(src.projectilePrefabs.ToArray());
            dest.survivorDefs.Add(src.survivorDefs.ToArray());
            dest.unlockableDefs.Add(src.unlockableDefs.ToArray());
            dest.skillDefs.Add(src.skillDefs.ToArray());
            dest.skillFamilies.Add(src.skillFamilies.ToArray());
            dest.entityStateTypes.Add(src.entityStateTypes.ToArray());
            dest.buffDefs.Add(src.buffDefs.ToArray());
            dest.itemDefs.Add(src.itemDefs.ToArray());
            dest.effectDefs.Add(src.effectDefs.ToArray());
            dest.networkSoundEventDefs.Add(src.networkSoundEventDefs.ToArray());
        }
    }

    /// <summary>
    /// ReportProgress drops its value in all three argument classes; the game feeds it into overall
    /// load progress.
    /// </summary>
    public class LoadStaticContentAsyncArgs { public void ReportProgress(float progress) { } }
    public class GetContentPackAsyncArgs { public ContentPack output = new ContentPack(); public void ReportProgress(float progress) { } }
    public class FinalizeAsyncArgs { public void ReportProgress(float progress) { } }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);
        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        /// <summary>
        /// Every provider's coroutines run to completion inside this one call, so a yield never
        /// waits a frame as it does in the game's asynchronous loading.
        /// </summary>
        internal static List<ContentPack> LoadAll()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p => { if (p != null && !providers.Contains(p)) providers.Add(p); });
            var packs = new List<ContentPack>();
            foreach (var p in providers)
            {
                Drain(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                var args = new GetContentPackAsyncArgs();
                Drain(p.GenerateContentPackAsync(args));
                if (string.IsNullOrEmpty(args.output.identifier)) args.output.identifier = p.identifier;
                packs.Add(args.output);
            }
            foreach (var p in providers) Drain(p.FinalizeAsync(new FinalizeAsyncArgs()));
            return packs;
        }

        private static void Drain(IEnumerator e)
        {
            if (e == null) return;
            var stack = new Stack<IEnumerator>();
            stack.Push(e);
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                // A yielded enumerator runs to its end before its parent resumes; any other
                // yielded value, such as null, just moves on to the parent's next step.
                if (top.Current is IEnumerator nested) stack.Push(nested);
            }
        }
    }
}
