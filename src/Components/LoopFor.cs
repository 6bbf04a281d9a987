using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Keeps a loopable ongoing effect (a cast's motes, say) running a set length: then particle
    // systems stop emitting, flickering lights stop flickering and every light fades out.
    public class LoopFor : MonoBehaviour
    {
        public float duration = 1f;

        bool stopped;
        float age;

        void Start()
        {
            // The length can travel along in the effect itself.
            var effect = GetComponent<EffectComponent>();
            // Only a positive genericFloat overrides the default duration.
            if (effect && effect.effectData != null && effect.effectData.genericFloat > 0f) duration = effect.effectData.genericFloat;
        }

        void Update()
        {
            age += Time.deltaTime;
            if (stopped || age < duration) return;
            // The flag makes the wind-down run once; without it a LightFade would be added every
            // frame.
            stopped = true;

            foreach (var particles in GetComponentsInChildren<ParticleSystem>())
                particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            // The flickers are disabled first so they do not overwrite the fade's intensity.
            foreach (var flicker in GetComponentsInChildren<LightFlicker>())
                flicker.enabled = false;
            foreach (var fire in GetComponentsInChildren<FireFlicker>())
                fire.enabled = false;
            foreach (var lightSource in GetComponentsInChildren<Light>())
                lightSource.gameObject.AddComponent<LightFade>().duration = 0.5f;
        }
    }
}
