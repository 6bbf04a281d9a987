using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Modules
{
    // The death ragdoll: the model's rigged bones go limp when the body dies.
    public static class Ragdoll
    {
        public static void Setup(GameObject characterModelObject)
        {
            List<Transform> bones = new List<Transform>();
            foreach (Rigidbody rigidbody in characterModelObject.GetComponentsInChildren<Rigidbody>(true))
            {
                // the bones only collide with the world, and only once he is down
                rigidbody.gameObject.layer = LayerIndex.ragdoll.intVal;
                Collider collider = rigidbody.GetComponent<Collider>();
                if (collider) collider.enabled = false;
                bones.Add(rigidbody.transform);
            }
            // A model without rigged bones just plays the death state.
            if (bones.Count == 0) return;

            RagdollController ragdoll = characterModelObject.GetComponent<RagdollController>();
            if (!ragdoll) ragdoll = characterModelObject.AddComponent<RagdollController>();
            ragdoll.bones = bones.ToArray();
        }
    }
}
