// Stand-in for the game's model plumbing: model locator, child locator, character model, ragdoll bones, temporary visual effects.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

// The game declares ChildLocator in the global namespace.
public partial class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair { public string name; public Transform transform; }
    public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

    public int FindChildIndex(string childName)
    {
        for (int i = 0; i < transformPairs.Length; i++) if (transformPairs[i].name == childName) return i;
        return -1;
    }
    public Transform FindChild(int childIndex) => childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
    public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));
    public GameObject FindChildGameObject(int childIndex) { var t = FindChild(childIndex); return t ? t.gameObject : null; }
    public GameObject FindChildGameObject(string childName) => FindChildGameObject(FindChildIndex(childName));
}

namespace RoR2
{
    public partial class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public partial class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
        /// <summary>
        /// Only a counter here: the game's CharacterModel uses invisibility and overlays to change
        /// its renderers, but this stub never touches a renderer.
        /// </summary>
        public int invisibilityCount;
    }

    public partial class RagdollController : MonoBehaviour
    {
        public Transform[] bones = Array.Empty<Transform>();
    }

    public partial class TemporaryVisualEffect : MonoBehaviour
    {
        public Transform visualTransform;
        /// <summary>
        /// These arrays are only held: nothing here switches the enter or exit components on or
        /// off, unlike the game's TemporaryVisualEffect.
        /// </summary>
        public MonoBehaviour[] enterComponents = Array.Empty<MonoBehaviour>();
        public MonoBehaviour[] exitComponents = Array.Empty<MonoBehaviour>();
    }
}
