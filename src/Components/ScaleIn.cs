/*
 * ScaleIn grows an object from `startScale` times its authored scale up to full size over
 * `duration`, with an ease-out.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Grows an object in from a fraction of its full size, easing out.
    public class ScaleIn : MonoBehaviour
    {
        public float duration = 0.2f;
        public float startScale = 0.35f;

        Vector3 fullScale;
        float age;

        void Awake()
        {
            fullScale = transform.localScale;
        }

        void OnEnable()
        {
            age = 0f;
            Apply();
        }

        void Update()
        {
            // Once the time is used up it stops writing, and the last Apply has already clamped
            // the scale to full size.
            if (age >= duration) return;
            age += Time.deltaTime;
            Apply();
        }

        void Apply()
        {
            var progress = Mathf.Clamp01(age / duration);
            // The curve is a quadratic ease-out; at progress 0.5 the factor is 0.75, giving a
            // scale of lerp(0.35, 1, 0.75) ≈ 0.84.
            transform.localScale = fullScale * Mathf.Lerp(startScale, 1f, 1f - (1f - progress) * (1f - progress));
        }
    }
}
