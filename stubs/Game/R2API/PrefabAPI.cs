// Stand-in for R2API's PrefabAPI: template (prefab) clones of objects, optionally marked for network registration.
using System.Collections.Generic;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        private static readonly HashSet<GameObject> networkPrefabs = new HashSet<GameObject>();

        public static GameObject InstantiateClone(GameObject g, string nameToSet) => InstantiateClone(g, nameToSet, true);

        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork)
        {
            var clone = StandIn.World.Clone(g, false);
            clone.name = nameToSet;
            if (registerNetwork) RegisterNetworkPrefab(clone);
            return clone;
        }

        public static void RegisterNetworkPrefab(GameObject g)
        {
            if (g) networkPrefabs.Add(g);
        }
    }
}
