using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // A one-shot eye flare spawned on the model's "RinneganPoint" child; nothing happens without the point or
    // the prefab.
    public static class RinneganEye
    {
        public static void Flare(GameObject bodyObject, float seconds)
        {
            // A null body object simply does nothing.
            var ml = bodyObject ? bodyObject.GetComponent<RoR2.ModelLocator>() : null;
            var cl = (ml && ml.modelTransform) ? ml.modelTransform.GetComponent<ChildLocator>() : null;
            var point = cl ? cl.FindChild("RinneganPoint") : null;
            if (!point || !SasukeAssets.rinneganFlarePrefab) return;

            var flare = Object.Instantiate(SasukeAssets.rinneganFlarePrefab, point); // parented to the cast point so it follows the model
            flare.transform.localPosition = Vector3.zero;
            flare.transform.localRotation = Quaternion.identity;
            // Removed after the given seconds, or earlier if the model it is parented to is
            // destroyed.
            Object.Destroy(flare, seconds);
        }
    }
}
