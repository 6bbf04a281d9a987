using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // The Susanoo ribs around the model, faded in and out and thinned when the camera is inside them.
    public class SusanooVeil : MonoBehaviour {
        private const float fadeIn = 0.12f;
        private const float fadeOut = 0.3f;
        private const float cameraInside = 2.3f;
        private const float cameraClear = 3.6f;

        private static readonly int intensityId = Shader.PropertyToID("_Intensity");

        private GameObject ribs;
        private Renderer[] ribRenderers;
        private MaterialPropertyBlock block;
        private float shownAt;
        private float until = -1f;

        public static void Show(GameObject bodyObject, float seconds, bool withBlade) {
            ModelLocator locator = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            Transform model = locator ? locator.modelTransform : null;
            if (!model) return;

            SusanooVeil veil = model.GetComponent<SusanooVeil>();
            if (!veil) veil = model.gameObject.AddComponent<SusanooVeil>();
            // The fade-in restarts only when the veil had expired, so refreshing an active veil
            // does not flicker.
            if (Time.time > veil.until) veil.shownAt = Time.time;
            // Max keeps a longer showing from being cut short by a shorter call.
            veil.until = Mathf.Max(veil.until, Time.time + seconds);
        }

        private void Awake() {
            block = new MaterialPropertyBlock();
        }

        private void LateUpdate() {
            float now = Time.time;
            // Stays visible through the fade-out tail, then the ribs are destroyed and rebuilt on
            // the next showing.
            bool visible = now < until + fadeOut;
            if (visible && !ribs && SasukeAssets.susanooRibsPrefab) {
                ribs = Instantiate(SasukeAssets.susanooRibsPrefab, transform);
                ribs.transform.localPosition = Vector3.zero;
                ribs.transform.localRotation = Quaternion.identity;
                ribRenderers = ribs.GetComponentsInChildren<Renderer>();
            }
            if (!ribs) return;
            if (!visible) {
                Destroy(ribs);
                ribs = null;
                return;
            }

            // Fade-in over 0.12 s multiplied by fade-out over the last 0.3 s. For example, 0.06 s
            // after showing the intensity is 0.5.
            float intensity = Mathf.Clamp01((now - shownAt) / fadeIn) * Mathf.Clamp01((until + fadeOut - now) / fadeOut);
            Camera camera = Camera.main;
            if (camera)
                intensity *= Mathf.InverseLerp(cameraInside, cameraClear,
                    Vector3.Distance(camera.transform.position, transform.position + Vector3.up * 1.5f));
            block.SetFloat(intensityId, intensity);
            foreach (Renderer renderer in ribRenderers)
                renderer.SetPropertyBlock(block);
        }

        private void OnDestroy() {
            if (ribs) Destroy(ribs);
        }
    }
}
