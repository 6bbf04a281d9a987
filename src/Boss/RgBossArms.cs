/*
 * Runs the rival's Susanoo arm attack as a chain of blows, one for each entry in
 * RinneganBossValues.armsDurations. Next moves to the next blow index, records when that blow
 * started and clears the struck flag. FixedUpdate lands each blow 0.7 seconds after it starts,
 * which on the server hits a sector in front of the rival. Once 0.7 plus 0.6 times that blow's
 * duration has passed, the next blow starts. After the last blow, the authority hands off to a
 * 1.5-second rest, and blow index 1 uses the slam effect and a larger upward push.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    /// <summary>The Susanoo's long arms strike in a series of sweeps in front of the rival;
    /// the second blow is a slam that throws its targets high.</summary>
    public class RgBossArms : RgBossState
    {
        /// <summary>
        /// Starts at -1 so the Next call in OnEnter makes it 0. It indexes both armsDurations and
        /// armsDamages, so armsDamages needs at least as many entries as armsDurations.
        /// </summary>
        private int blow = -1;
        private float blowAt;
        private bool struck;

        public override void OnEnter()
        {
            base.OnEnter();
            SusanooVeil.Show(gameObject, 5.1f, true);
            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
            Say(SasukeVoiceLines.Susanoo, 0.8f, false);
            // Must run here so blow and blowAt are valid before the first FixedUpdate reads them.
            Next();
        }

        private void Next()
        {
            blow++;
            blowAt = fixedAge;
            struck = false;
            CharacterBody victim = TargetBody;
            if (victim) Turn(victim.footPosition, 60f);
            // The animation length matches the end-of-blow threshold in FixedUpdate: a duration of
            // 1.0 gives 0.7 + 0.6 = 1.3 seconds, and the blow also ends at age 1.3.
            Play("SusanooSlash", 0.7f + RinneganBossValues.armsDurations[blow] * 0.6f, 0.08f, "Kusanagi2");
            Fx(SasukeAssets.susanooArmEffect, characterBody.corePosition + Forward * 2f, 3f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            // Timed from the current blow's start, not from entering the state.
            float age = fixedAge - blowAt;
            if (!struck && age >= 0.7f)
            {
                struck = true;
                Util.PlaySound(SasukeSounds.susanooSwing, gameObject);
                // The apex sits 1.5 units behind the core, so bodies pressed right against the
                // rival's front still fall inside the sector.
                Vector3 apex = characterBody.corePosition - Forward * 1.5f;
                Vector3 forward = Forward;
                Fx(blow == 1 ? SasukeAssets.susanooSlamEffect : SasukeAssets.susanooSweepEffect,
                    characterBody.footPosition + forward * RinneganBossValues.armsRadius * 0.5f, RinneganBossValues.armsRadius * 0.6f, false);
                if (NetworkServer.active)
                {
                    // The hit sound plays only when Hit reports at least one body struck and the
                    // sound asset exists. Knockback is 1800 forward plus 1200 up on the slam, or
                    // 500 up on the other blows.
                    if (RgStrike.Hit(characterBody, body => RgStrike.InSector(apex, forward,
                            RinneganBossValues.armsRadius, RinneganBossValues.armsHalfAngle,
                            body, 8f),
                        RinneganBossValues.armsDamages[blow], body => forward * 1800f + Vector3.up * (blow == 1 ? 1200f : 500f),
                        DamageTypeCombo.GenericSpecial, 1f, null, SasukeAssets.hitSparkEffect) > 0
                        && SasukeAssets.susanooHitSound)
                    {
                        EffectManager.SimpleSoundEffect(SasukeAssets.susanooHitSound.index, characterBody.corePosition, true);
                    }
                    RgStrike.Shake(characterBody.corePosition, 1.5f, 0.3f, 40f);
                }
            }
            if (age >= 0.7f + RinneganBossValues.armsDurations[blow] * 0.6f)
            {
                // Every blow but the last chains straight into the next one. Only the final index
                // ends the state, and only the authority sets the next state.
                if (blow < RinneganBossValues.armsDurations.Length - 1) { Next(); return; }
                if (isAuthority) outer.SetNextState(new RgBossRest { duration = 1.5f });
            }
        }

        public override void OnExit() { Release(0.2f); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }
    }
}
