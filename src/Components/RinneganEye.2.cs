using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    public static class RinneganEye {
        /// <summary>
        /// Does nothing without a model, the RinneganPoint child or the prefab. The flare is
        /// parented to the point, so it follows the eye until it is destroyed after the given
        /// seconds.
        /// </summary>
        public static void Flare(GameObject bodyObject, float seconds) {
            ModelLocator locator = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            ChildLocator children = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            Transform point = children ? children.FindChild("RinneganPoint") : null;
            if (!point || !SasukeAssets.rinneganFlarePrefab) return;

            GameObject flare = Object.Instantiate(SasukeAssets.rinneganFlarePrefab, point);
            flare.transform.localPosition = Vector3.zero;
            flare.transform.localRotation = Quaternion.identity;
            Object.Destroy(flare, seconds);
        }
    }
}
