/*
 * Entry state for full Susanoo. It shows the form model at once, has the server enter the form,
 * plays the rise animation, sound, voice line, burst and shake, then returns to main after the
 * enter duration. Only death can interrupt it.
 */
using EntityStates;
using RoR2;
using SasukeRinneganMod.Forms;
using SasukeRinneganMod.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo
{
    public class PerfectEnter : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // Runs on every machine, not only the server, so each client shows the model without
            // waiting.
            FormController.ShowNow(gameObject, true);

            if (NetworkServer.active)
            {
                FormController.ServerEnter(characterBody);
            }

            // SusEnter, played over the state's 1.1 seconds.
            PlayAnimation("FullBody, Override", "SusEnter", "Roll.playbackRate", PerfectStaticValues.enterDuration, 0f);

            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Susanoo, 1f, true);

            PerfectFx.Spawn(SasukeAssets.susanooImpactEffect, characterBody.footPosition + Vector3.up, 6f);
            PerfectFx.Shake(characterBody.corePosition, 4f, 0.5f, 60f);

            // Stops where it is rather than dropping, keeping only upward motion.
            if (isAuthority && characterMotor)
            {
                // For example, velocity (8, −5, 3) becomes (0, 0, 0), while (8, 4, 3) becomes (0,
                // 4, 0).
                characterMotor.velocity = new Vector3(0f, Mathf.Max(0f, characterMotor.velocity.y), 0f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= PerfectStaticValues.enterDuration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
