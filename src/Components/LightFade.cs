/*
 * LightFade scales a light from its starting intensity down to zero over `duration` seconds,
 * straight-line.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Fades a light's intensity to nothing over its life instead of cutting it.
    public class LightFade : MonoBehaviour
    {
        public float duration = 0.3f;

        Light lightSource;
        float intensity, age;

        void Awake()
        {
            lightSource = GetComponent<Light>();
            // The base brightness is read once, from the light's value at Awake.
            intensity = lightSource ? lightSource.intensity : 0f;
        }

        void OnEnable()
        {
            age = 0f;
            // Re-enabling restarts the fade from full brightness.
            if (lightSource) lightSource.intensity = intensity;
        }

        void Update()
        {
            age += Time.deltaTime;
            if (lightSource)
                lightSource.intensity = intensity * Mathf.Clamp01(1f - age / duration);
        }

        public static void AddTo(GameObject prefab, float duration)
        {
            if (!prefab) return;

            foreach (var lightSource in prefab.GetComponentsInChildren<Light>(true))
                lightSource.gameObject.AddComponent<LightFade>().duration = duration;
        }
    }
}
