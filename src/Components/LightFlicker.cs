/*
 * LightFlicker multiplies a light's base intensity by a fresh random factor every frame.
 */
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Flame lights jump in brightness frame to frame.
    public class LightFlicker : MonoBehaviour
    {
        public float min = 0.45f;
        public float max = 1.4f;

        Light lightSource;
        float intensity;

        void Awake()
        {
            lightSource = GetComponent<Light>();
            // The base intensity is captured once, so the factors never compound from frame to
            // frame.
            intensity = lightSource ? lightSource.intensity : 0f;
        }

        void Update()
        {
            if (lightSource)
                lightSource.intensity = intensity * Random.Range(min, max);
        }

        public static void AddTo(GameObject prefab)
        {
            if (!prefab) return;

            // Inactive lights included.
            foreach (var lightSource in prefab.GetComponentsInChildren<Light>(true))
                lightSource.gameObject.AddComponent<LightFlicker>();
        }
    }
}
