using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Modules
{
    // Loading of game prefabs by name and of the bundle's effect prefabs.
    public static class Asset
    {
        // One of the game's crosshairs, e.g. "SimpleDot" for SimpleDotCrosshair.
        public static GameObject LoadCrosshair(string crosshairName)
        {
            GameObject crosshair = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/" + crosshairName + "Crosshair.prefab").WaitForCompletion();
            if (!crosshair) Log.Error("could not load the crosshair " + crosshairName);
            return crosshair;
        }

        // A bundle prefab made into an effect: it times out, never outranks other effects, plays its sound,
        // and optionally follows the transform it is spawned on. The caller sets the lifetime.
        public static GameObject LoadEffect(AssetBundle bundle, string resourceName, string soundName, bool parentToTransform)
        {
            GameObject effect = bundle.LoadAsset<GameObject>(resourceName);
            if (!effect)
            {
                Log.ErrorAssetBundle(resourceName, bundle.name);
                return null;
            }

            if (!effect.GetComponent<DestroyOnTimer>()) effect.AddComponent<DestroyOnTimer>().duration = 12f;
            if (!effect.GetComponent<NetworkIdentity>()) effect.AddComponent<NetworkIdentity>();

            VFXAttributes attributes = effect.GetComponent<VFXAttributes>();
            if (!attributes) attributes = effect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;

            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (!component) component = effect.AddComponent<EffectComponent>();
            component.applyScale = false;
            component.parentToReferencedTransform = parentToTransform;
            component.positionAtReferencedTransform = true;
            component.soundName = soundName;

            Content.CreateAndAddEffectDef(effect);
            return effect;
        }
    }
}
