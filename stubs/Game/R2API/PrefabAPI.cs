// Stand-in for R2API's PrefabAPI: template (prefab) clones of objects (no network registration in a single-player host).
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = StandIn.World.Clone(g, false);
            clone.name = nameToSet;
            return clone;
        }
    }
}
