// Stand-in for the game's skins and lobby/model-panel bits: SkinDef, ModelSkinController, ModelPanelParameters, AimAnimator, viewables, mannequins, soundbanks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        [Serializable]
        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public SkinDef[] baseSkins = Array.Empty<SkinDef>();
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();

        public void Apply(GameObject modelObject)
        {
            if (!modelObject) return;
            foreach (var b in baseSkins) if (b) b.Apply(modelObject);
            var model = modelObject.GetComponent<CharacterModel>();
            foreach (var a in gameObjectActivations)
            {
                var go = Remap(a.gameObject, modelObject);
                if (go) go.SetActive(a.shouldActivate);
            }
            foreach (var m in meshReplacements)
            {
                var r = Remap(m.renderer ? m.renderer.gameObject : null, modelObject);
                // Only a MeshFilter on the mapped object gets the new mesh, so a
                // SkinnedMeshRenderer target is left unchanged, where the game's skin sets the
                // mesh on skinned renderers too.
                var filter = r ? r.GetComponent<MeshFilter>() : null;
                if (filter) filter.sharedMesh = m.mesh;
            }
            if (model && rendererInfos.Length > 0)
            {
                var infos = new CharacterModel.RendererInfo[rendererInfos.Length];
                for (int i = 0; i < infos.Length; i++)
                {
                    infos[i] = rendererInfos[i];
                    var go = Remap(infos[i].renderer ? infos[i].renderer.gameObject : null, modelObject);
                    infos[i].renderer = go ? go.GetComponent<Renderer>() : null;
                    if (infos[i].renderer && infos[i].defaultMaterial) infos[i].renderer.sharedMaterial = infos[i].defaultMaterial;
                }
                model.baseRendererInfos = infos;
            }
        }

        private GameObject Remap(GameObject go, GameObject modelObject)
        {
            if (!go || !rootObject || go.transform.IsChildOf(modelObject.transform)) return go;
            var path = new List<string>();
            for (var t = go.transform; t && t != rootObject.transform; t = t.parent) path.Insert(0, t.name);
            var cur = modelObject.transform;
            foreach (var p in path) { cur = cur.Find(p); if (!cur) return null; }
            return cur.gameObject;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
        public int currentSkinIndex = -1;
        internal int pendingSkinIndex;

        private void Start()
        {
            if (currentSkinIndex < 0 && skins != null && skins.Length > 0) ApplySkin(pendingSkinIndex);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            currentSkinIndex = skinIndex;
            skins[skinIndex].Apply(gameObject);
            StandIn.Events.Log("skin", $"{gameObject.name}: {skins[skinIndex].nameToken ?? skins[skinIndex].name}");
        }
    }

    public class ModelPanelParameters : MonoBehaviour
    {
        public Transform focusPointTransform;
        public Transform cameraPositionTransform;
        public Quaternion modelRotation = Quaternion.identity;
        public float minDistance = 1.5f;
        public float maxDistance = 10f;
    }

    /// <summary>
    /// This is empty, so nothing drives the model's aim animation as the game's component does.
    /// </summary>
    public class AimAnimator : MonoBehaviour { }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            /// <summary>
            /// isFolder and parent are ignored, so the node is not linked into a tree as the game's
            /// catalog nodes are.
            /// </summary>
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; }
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = StandIn.Game.BlankBuff("bdHiddenInvincibility");
            public static readonly BuffDef Immune = StandIn.Game.BlankBuff("bdImmune");
            public static readonly BuffDef Entangle = StandIn.Game.BlankBuff("bdEntangle", true);
            public static readonly BuffDef Slow50 = StandIn.Game.BlankBuff("bdSlow50", true);
        }
    }

    public static class DLC2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef DisableAllSkills = StandIn.Game.BlankBuff("bdDisableAllSkills", true);
        }
    }

    public abstract class PickupDropTable : ScriptableObject
    {
        public bool canDropBeReplaced = true;
    }

    public class ExplicitPickupDropTable : PickupDropTable
    {
        [Serializable]
        public struct PickupDefEntry
        {
            public UnityEngine.Object pickupDef;
            public float pickupWeight;
        }
        public PickupDefEntry[] pickupEntries = Array.Empty<PickupDefEntry>();
    }
}

namespace RoR2.WwiseUtils
{
    public class SoundbankLoader : MonoBehaviour
    {
        public string[] soundbankStrings = Array.Empty<string>();
        private static readonly HashSet<string> loaded = new HashSet<string>();
        private void Start()
        {
            // Each bank name is only logged once per process and is not loaded through the sound
            // engine.
            foreach (var s in soundbankStrings) if (loaded.Add(s)) StandIn.Events.Log("soundbank", s);
        }
    }
}

namespace RoR2.SurvivorMannequins
{
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }
}
