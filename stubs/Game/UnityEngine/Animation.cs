// Stand-in for the engine's Animator: stores parameters and the state last played per layer; no animation.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name;
    }

    // Layers (each with its states) and parameters, as the asset bundle's placeholder describes them.
    internal class AnimatorController
    {
        internal readonly List<string> layerNames = new List<string>();
        internal readonly List<HashSet<int>> layerStates = new List<HashSet<int>>();
        internal readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
    }

    public class Animator : Behaviour
    {
        internal AnimatorController controller;
        public float speed = 1f;
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal readonly Dictionary<int, string> playing = new Dictionary<int, string>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public AnimatorControllerParameter[] parameters
            => controller != null ? controller.parameters.ToArray() : new AnimatorControllerParameter[0];

        /// <summary>
        /// Any name or id is stored here, whereas Unity warns that a parameter the controller lacks
        /// does not exist.
        /// </summary>
        public void SetFloat(string name, float value) => values[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetBool(string name, bool value) => values[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => values[id] = value;

        public int GetLayerIndex(string layerName) => controller != null ? controller.layerNames.IndexOf(layerName) : -1;
        public bool HasState(int layer, int stateId)
            => controller != null && layer >= 0 && layer < controller.layerNames.Count && controller.layerStates[layer].Contains(stateId);

        /// <summary>
        /// A layer of -1 stores the state under layer 0, whereas Unity plays the first state of
        /// that name in any layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => playing[layer < 0 ? 0 : layer] = stateName;
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) => playing[layer < 0 ? 0 : layer] = stateName;
        // Without a layer the state's own layer is meant.
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration)
        {
            int layer = controller != null ? controller.layerStates.FindIndex(s => s.Contains(StringToHash(stateName))) : -1;
            playing[layer < 0 ? 0 : layer] = stateName;
        }
    }
}
