/*
 * Plays a short flinch when his Susanoo dies. Entry plays the animation, a sound, a hurt line and
 * a burst at the chest; FixedUpdate holds him each tick until staggerTime, and OnExit releases the
 * hold over 0.2 s.
 */
using EntityStates;
using KizunaMod;
using R2API;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss {
    // The one-second flinch when his Susanoo dies.
    public class RgSusStagger : RgSusState {
        public override void OnEnter() {
            base.OnEnter();
            Play("SusChidoriRelease", 1f, 0.05f, "SusCast");
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            Say(SasukeVoiceLines.Hurt, 0.8f, false);
            Fx(SasukeAssets.arrowBurstEffect, ChildAt("Chest", characterBody.corePosition), 4f, false);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            Hold();
            // Only the authority moves the state on.
            if (isAuthority && fixedAge >= RinneganBossValues.staggerTime) {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit() {
            Release(.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            // Death is the minimum priority, so lesser interrupts cannot cut the flinch short.
            return InterruptPriority.Death;
        }
    }
}
