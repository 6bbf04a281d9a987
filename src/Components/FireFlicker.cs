using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // A fire's lights lick like a bonfire (gentle perlin noise instead of LightFlicker's jitter) and
    // fade out over the last `fadeOut` seconds of `lifetime`, when one is set.
    public class FireFlicker : MonoBehaviour
    {
        public float fadeOut = 0.6f;
        public float lifetime;

        Light[] lights;
        float[] intensities;
        float seed, age;

        void Awake()
        {
            lights = GetComponentsInChildren<Light>(true);
            intensities = new float[lights.Length];
            for (int i = 0; i < lights.Length; i++) intensities[i] = lights[i].intensity;
            // A random seed keeps separate fires from licking in step.
            seed = Random.value * 100f;
        }

        void OnEnable()
        {
            age = 0f;
        }

        void Update()
        {
            age += Time.deltaTime;
            // With lifetime 3 and fadeOut 0.6, lights stay full until 2.4 s and reach zero at 3 s.
            var faded = lifetime > 0f ? Mathf.Clamp01((lifetime - age) / fadeOut) : 1f;
            // The lick factor ranges from 0.75 to about 1.15 of the base intensity.
            var lick = 0.75f + 0.4f * Mathf.PerlinNoise(seed, Time.time * 12f);

            for (int i = 0; i < lights.Length; i++)
                if (lights[i]) lights[i].intensity = intensities[i] * faded * lick;
        }
    }
}
