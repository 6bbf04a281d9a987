using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Fades a spawned ghost in quickly and out over its last moments.
    public class GhostFade : MonoBehaviour {
        private const float fadeIn = 0.06f;

        private static readonly int intensityId = Shader.PropertyToID("_Intensity");

        public float lifetime = 0.75f;
        public float fadeOut = 0.25f;

        private Renderer[] renderers;
        private MaterialPropertyBlock block;
        private float age;

        /// <summary>
        /// Adds the component to the prefab, so every spawned copy inherits these settings.
        /// </summary>
        public static void AddTo(GameObject prefab, float lifetime, float fadeOut) {
            if (!prefab) return;
            GhostFade fade = prefab.AddComponent<GhostFade>();
            fade.lifetime = lifetime;
            fade.fadeOut = fadeOut;
        }

        private void Awake() {
            renderers = GetComponentsInChildren<Renderer>(true);
            block = new MaterialPropertyBlock();
            Apply();
        }

        private void Update() {
            age += Time.deltaTime;
            Apply();
        }

        private void Apply() {
            // Reaches 1 after 0.06 s and falls to 0 at lifetime. The Max guards against division
            // by zero when fadeOut is zero. This component does not destroy the object.
            float intensity = Mathf.Clamp01(age / fadeIn) * Mathf.Clamp01((lifetime - age) / Mathf.Max(0.01f, fadeOut));
            block.SetFloat(intensityId, intensity);
            foreach (Renderer renderer in renderers) {
                // Particle renderers are skipped so they keep their own shading.
                if (renderer && !(renderer is ParticleSystemRenderer))
                    renderer.SetPropertyBlock(block);
            }
        }
    }
}
