using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Susanoo's golden ribs clad Sasuke's body for as long as he is invincible. The body is left alone and
    // the ribs added on top; they fade with the invincibility, and camera proximity clears them so they
    // never cover the screen.
    public class SusanooVeil : MonoBehaviour
    {
        /// <summary>
        /// Fade times are in seconds: the ribs reach full 0.12 s after showing and take 0.3 s to
        /// clear after the invincibility ends.
        /// </summary>
        private const float fadeIn = 0.12f;
        private const float fadeOut = 0.3f;

        private float until = -1f;  // while Time.time has not passed it (plus the fade-out) the ribs stand
        private const float cameraInside = 2.3f;   // at or below this camera distance the ribs are gone entirely
        private const float cameraClear = 3.6f;    // beyond this they are back at full

        private GameObject ribs;
        private Renderer[] ribRenderers;
        private MaterialPropertyBlock block;
        private CharacterModel characterModel;
        private bool wasOni;
        private float shownAt;
        private static readonly int intensityId = Shader.PropertyToID("_Intensity");

        // Extend (never cut short) Sasuke's ribs.
        public static void Show(GameObject bodyObject, float seconds, bool withBlade)
        {
            // Attach to the visible model so the ribs go with it when the model is replaced.
            ModelLocator locator = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            Transform host = locator ? locator.modelTransform : null;
            if (!host)
            {
                return;
            }

            SusanooVeil veil = host.GetComponent<SusanooVeil>();
            if (!veil)
            {
                veil = host.gameObject.AddComponent<SusanooVeil>();
            }
            // Only restart the fade-in when the ribs were no longer standing.
            if (Time.time > veil.until)
            {
                veil.shownAt = Time.time;
            }
            // Max keeps the later end, so a shorter overlapping call never ends the ribs early.
            veil.until = Mathf.Max(veil.until, Time.time + seconds);
        }

        private void Awake() => block = new MaterialPropertyBlock();

        private void LateUpdate()
        {
            float now = Time.time;
            // The ribs stay through the fade-out tail, so they are destroyed 0.3 s after until,
            // not at until.
            bool on = now < until + fadeOut;

            if (on && !ribs && SasukeAssets.susanooRibsPrefab)
            {
                ribs = Object.Instantiate(SasukeAssets.susanooRibsPrefab, transform);
                ribs.transform.localPosition = Vector3.zero;
                ribs.transform.localRotation = Quaternion.identity;
                ribRenderers = ribs.GetComponentsInChildren<Renderer>();
            }
            if (!ribs)
            {
                return;
            }
            if (!on)
            {
                Object.Destroy(ribs);
                ribs = null;
                return;
            }

            // Example: shown at t=10 for 2 s, so until=12. At t=10.06 the fade is 0.06/0.12 = 0.5.
            // At t=12.15 it is (12.3-12.15)/0.3 = 0.5.
            float fade = Mathf.Clamp01((now - shownAt) / fadeIn) * Mathf.Clamp01((until + fadeOut - now) / fadeOut);
            Camera cam = Camera.main;
            if (cam)
            {
                Vector3 torso = transform.position + Vector3.up * 1.5f;
                // The fade is 0 at 2.3 m and 1 at 3.6 m. At 2.95 m it is (2.95-2.3)/1.3 = 0.5.
                fade *= Mathf.InverseLerp(cameraInside, cameraClear, Vector3.Distance(cam.transform.position, torso));
            }
            block.SetFloat(intensityId, fade);
            // Oni power lets the red cross the gold: the ribs take the Oni edge.
            if (!characterModel)
            {
                characterModel = GetComponent<CharacterModel>();
            }
            bool onOni = characterModel && characterModel.body && OniEdge.Possessed(characterModel.body);
            if (!onOni && wasOni)
            {
                // A fresh block drops the crimson rim and darkened colour left by OniEdge.Set when
                // Oni ends.
                block = new MaterialPropertyBlock();
            }
            wasOni = onOni;
            foreach (Renderer r in ribRenderers)
            {
                if (onOni)
                {
                    // Each rib starts from a clean block, so no colour carries to the next.
                    block.Clear();
                    OniEdge.Set(block, r);
                }
                block.SetFloat(intensityId, fade);
                r.SetPropertyBlock(block);
            }
        }

        private void OnDestroy()
        {
            if (ribs)
            {
                Object.Destroy(ribs);
            }
        }
    }
}
