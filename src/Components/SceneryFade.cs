using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Fades a piece of scenery and its lights out, then removes it.
    public class SceneryFade : MonoBehaviour {
        private static readonly int intensityId = Shader.PropertyToID("_Intensity");

        private float age;
        private float duration = 1f;
        private Renderer[] renderers;
        private Light[] lights;
        private float[] lightLevels;
        private MaterialPropertyBlock block;

        public static void Begin(GameObject scenery, float seconds) {
            // A second call while fading is ignored, so the first duration holds. The 0.05 s floor
            // avoids division by zero.
            if (!scenery || scenery.GetComponent<SceneryFade>()) return;
            scenery.AddComponent<SceneryFade>().duration = Mathf.Max(0.05f, seconds);
        }

        private void Awake() {
            renderers = GetComponentsInChildren<Renderer>(true);
            lights = GetComponentsInChildren<Light>(true);
            // Original light levels are stored so lights scale down from their own brightness, not
            // toward a shared value.
            lightLevels = new float[lights.Length];
            for (int i = 0; i < lights.Length; i++)
                lightLevels[i] = lights[i].intensity;
            block = new MaterialPropertyBlock();
            foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
                particles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
        }

        private void Update() {
            age += Time.deltaTime;
            float level = Mathf.Clamp01(1f - age / duration);
            block.SetFloat(intensityId, level);
            foreach (Renderer renderer in renderers) {
                if (renderer && !(renderer is ParticleSystemRenderer))
                    renderer.SetPropertyBlock(block);
            }
            for (int i = 0; i < lights.Length; i++) {
                if (lights[i]) lights[i].intensity = lightLevels[i] * level;
            }
            if (age >= duration) Destroy(gameObject);
        }
    }
}
