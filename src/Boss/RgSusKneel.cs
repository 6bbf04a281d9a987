/*
 * Runs the boss's kneel after his Susanoo breaks. On entry it plays the clip, sound and slam
 * effect, and the server turns the down buff on. Update slows the roll playback at kneelDown and
 * starts the rise at kneelTime − kneelUp. FixedUpdate holds him each tick, and the authority
 * returns to the main state at kneelTime; OnExit clears the buff.
 */
using EntityStates;
using KizunaMod;
using R2API;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss {
    // The kneel after his Susanoo is broken: the down buff is on while it lasts.
    public class RgSusKneel : RgSusState {
        /// <summary>
        /// held and rising make each timed step in Update fire once, since Update runs every frame.
        /// </summary>
        private bool held;
        private bool rising;

        public override void OnEnter() {
            base.OnEnter();
            Play("SusExit", 2f, 0.15f, "SusCast");
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            if (NetworkServer.active) {
                RinneganBoss.Set(characterBody, RinneganBoss.downBuff, true);
            }
            Fx(SasukeAssets.susanooSlamEffect, characterBody.footPosition, 12f, false);
        }

        public override void Update() {
            base.Update();
            if (!held && age >= RinneganBossValues.kneelDown) {
                held = true;
                Animator animator = GetModelAnimator();
                if (animator) {
                    // Example: with a 2 s clip the rate becomes 2 × 0.7 / 10 = 0.14.
                    animator.SetFloat("Roll.playbackRate", SasukeAnimator.ClipLength("SusExit") * 0.7f / 10f);
                }
            }
            if (!rising && age >= RinneganBossValues.kneelTime - RinneganBossValues.kneelUp) {
                rising = true;
                Release(RinneganBossValues.kneelUp);
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            Hold();
            if (isAuthority && fixedAge >= RinneganBossValues.kneelTime) {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit() {
            if (NetworkServer.active) {
                RinneganBoss.Set(characterBody, RinneganBoss.downBuff, false);
            }
            // If the state ends before the 4.3 s rise, the hold is still released, over a shorter
            // 0.3 s.
            if (!rising) {
                Release(.3f);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.Death;
        }
    }
}
