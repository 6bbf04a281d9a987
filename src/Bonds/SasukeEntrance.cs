/*
 * Stages Sasuke's arrival on a fixed timeline. He is hidden at Begin, revealed with a swap effect,
 * eye flare and voice line, and then a scaled Susanoo copy rises, fades in, punches and sends an
 * impact at the clash point before fading out. Tick gives each beat its own bool, passed by
 * reference to Passed. Rise creates the copy, its renderers and the property block that Show, Play
 * and LetGo use afterwards.
 */
using KizunaMod;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds {
    // The entrance already owns Sasuke's appearance, so the limb is a plain
    // copy of the kit's perfectSusanooPrefab, its animations played here by
    // hand because the limb has no entity-state to drive it.
    public class SasukeEntrance : KizunaEntranceActor {
        /// <summary>
        /// Used twice: as the sideways offset of the knuckles from scene.clash in Rise, and as the
        /// fade length LetGo gets at 6.60.
        /// </summary>
        const float fistGap = 0.9f;
        const float flareAfter = 0.4f;
        static readonly int intensityId = Shader.PropertyToID("_Intensity");

        CharacterModel characterModel;
        bool hidden;

        GameObject susanoo;
        Renderer[] susanooRenderers;
        MaterialPropertyBlock block;

        bool arrived, flared, risen, punched, clashed, faded;

        public override void Begin() {
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            characterModel = model ? model.GetComponent<CharacterModel>() : null;
            Hide(true); // he comes out of the flash, so he must not be there before it
        }

        public override void Tick(float time) {
            if (Passed(ref arrived, 3.10f)) Arrive();
            if (Passed(ref flared, 3.50f)) {
                RinneganEye.Flare(body.gameObject, 0.7f);
                StormVoice.Say(body.gameObject, SasukeVoiceLines.Intro, 1.0f, true);
            }
            if (Passed(ref risen, 4.00f)) Rise();

            // Intensity ramps from 0 to 1 over 0.7s starting at 4.00, so time 4.35 gives 0.5. The
            // window runs to 4.8, so a frame landing past 4.7 still clamps to full.
            if (susanoo && !faded && time < 4.00f + 0.8f) Show(Mathf.Clamp01((time - 4.00f) / 0.70f));

            if (Passed(ref punched, 5.10f)) {
                Play("Punch", 0.03f);
                Util.PlaySound(SasukeSounds.susanooSwing, body.gameObject);
            }
            // 0.15 × 17/10.7 ≈ 0.238, so the impact lands near 5.338s. This uses the fallback
            // knuckle height, not the prefab's measured one.
            if (Passed(ref clashed, 5.10f + 0.15f * (17f / 10.7f))) { // the fists meet where you stood
                if (SasukeAssets.susanooImpactEffect)
                    EffectManager.SpawnEffect(SasukeAssets.susanooImpactEffect,
                        new EffectData { origin = scene.clash, scale = 11f }, false);
                Util.PlaySound(SasukeSounds.susanooHit, body.gameObject);
            }
            if (Passed(ref faded, 6.60f)) LetGo(fistGap);
        }

        void Arrive() {
            Vector3 mark = scene.sasukeMark;
            Hide(false);
            if (SasukeAssets.swapEffect)
                EffectManager.SpawnEffect(SasukeAssets.swapEffect,
                    new EffectData { origin = mark + Vector3.up, scale = 1f }, false);
            Util.PlaySound(SasukeSounds.swap, body.gameObject);
        }

        void Rise() {
            if (!SasukeAssets.perfectSusanooPrefab) return;

            // Scaled so the knuckles sit 17 units up, whatever the prefab's own height.
            Transform fist = SasukeAssets.perfectSusanooPrefab.transform.Find("PunchKnuckles");
            // Fallback knuckle offset for when the prefab has no PunchKnuckles child.
            Vector3 tip = fist ? fist.localPosition : new Vector3(0.9f, 10.7f, 3.4f);
            // With the fallback, tip.y is 10.7, giving a scale of about 1.589. The Max keeps the
            // divisor at least 1, so the scale never exceeds 17.
            float scale = 17f / Mathf.Max(1f, tip.y);

            Quaternion look = Quaternion.LookRotation(-scene.right);
            // Subtracting the rotated, scaled tip puts the knuckles at scene.clash plus fistGap
            // along scene.right.
            Vector3 place = scene.clash + scene.right * fistGap - look * (tip * scale);

            susanoo = Object.Instantiate(SasukeAssets.perfectSusanooPrefab, place, look);
            susanoo.transform.localScale = Vector3.one * scale;
            susanooRenderers = susanoo.GetComponentsInChildren<Renderer>(true);
            block = new MaterialPropertyBlock();
            Play("Ready", 0f);
            Show(0f);
            Util.PlaySound(SasukeSounds.susanooRise, body.gameObject);
        }

        void Show(float level) {
            if (susanooRenderers == null) return;
            block.SetFloat(intensityId, level);
            foreach (Renderer renderer in susanooRenderers) {
                // Particle renderers are skipped, so only the other renderers receive the
                // intensity value.
                if (!renderer || renderer is ParticleSystemRenderer) continue;
                renderer.SetPropertyBlock(block);
            }
        }

        void LetGo(float seconds) {
            if (susanoo) SceneryFade.Begin(susanoo, seconds);
            // Clearing the reference stops the fade-in on later ticks, makes Play find no
            // animator, and turns a second LetGo into a no-op.
            susanoo = null;
        }

        void Play(string state, float blend) {
            Animator animator = susanoo ? susanoo.GetComponentInChildren<Animator>() : null;
            if (!animator) return;
            if (blend > 0f) animator.CrossFadeInFixedTime(state, blend);
            else animator.Play(state, 0, 0f);
        }

        void Hide(bool hide) {
            // The flag keeps invisibilityCount balanced, because each increment here is matched by
            // exactly one decrement.
            if (hidden == hide || !characterModel) return;
            hidden = hide;
            characterModel.invisibilityCount += hide ? 1 : -1;
        }

        public override void End() {
            // If the scene ends before 6.60, the copy gets a shorter 0.3s fade. If it was already
            // let go, this does nothing.
            LetGo(0.3f);
            Hide(false);
        }
    }
}
