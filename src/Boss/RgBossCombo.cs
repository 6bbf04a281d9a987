/*
 * Plays the boss's chain of sword cuts, one entry of the RinneganBossValues combo arrays per cut,
 * with blow as the shared index. Next advances the index and sets the timing of the new cut.
 * FixedUpdate measures the time within the cut, lunges him forward up to the hit and strikes once.
 * When the cut's duration runs out it moves to the next cut or to a recovery hold. Damage runs
 * only on the server, and the authority returns to the main state after comboRecover.
 */
using System.Collections.Generic;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Audio;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    // Full Susano-o. Cut N is its own clip, played once at its own speed.
    public class RgBossCombo : RgBossState
    {
        /// <summary>
        /// Starts at -1 so that the Next call in OnEnter lands on cut 0.
        /// </summary>
        int blow = -1;
        float blowStart;
        float duration;
        float hitAt;
        /// <summary>
        /// Forward distance already pushed during this cut; Next resets it, so each cut's lunge is
        /// added in increments from zero.
        /// </summary>
        float lunged;
        bool struck;
        bool paced;
        bool recovering;

        public override void OnEnter()
        {
            base.OnEnter();
            BladeCurrent.Keep(gameObject, 4f);
            Next();
        }

        void Next()
        {
            blow++;
            blowStart = fixedAge;
            struck = false;
            lunged = 0f;

            CharacterBody aim = TargetBody;
            if (aim)
            {
                // Only the first cut turns him around.
                Turn(aim.footPosition, blow == 0 ? 180f : RinneganBossValues.comboTurn);
            }

            string state = RinneganBossValues.comboStates[blow];

            // Cut 0 has its own windup. Its clip is played over the windup divided by its hit
            // fraction, so the hit frame arrives exactly at comboWindup. Example: a windup of 0.6
            // and a hit fraction of 0.4 give a play duration of 1.5, which reaches 40% at 0.6.
            // With comboDurations[0] of 1, the remaining 60% takes 0.6, so the duration is 1.2.
            if (blow == 0)
            {
                hitAt = RinneganBossValues.comboWindup;
                duration = RinneganBossValues.comboWindup + RinneganBossValues.comboDurations[0] * (1f - RinneganBossValues.comboHits[0]);
                Play(state, RinneganBossValues.comboWindup / RinneganBossValues.comboHits[0], 0.12f);
            }
            else
            {
                duration = RinneganBossValues.comboDurations[blow];
                hitAt = duration * RinneganBossValues.comboHits[blow];
                Play(state, duration, 0.06f);
                Util.PlaySound(SasukeSounds.kusanagiSwing, gameObject);
            }

            if (blow == RinneganBossValues.comboStates.Length - 1)
            {
                Say(SasukeVoiceLines.Finisher, 1f, false);
            }
            else
            {
                Say(SasukeVoiceLines.Grunt, 0.4f, false);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float at = fixedAge - blowStart;

            if (recovering)
            {
                Hold();
                if (isAuthority && at >= RinneganBossValues.comboRecover)
                {
                    outer.SetNextStateToMain();
                }
                return;
            }

            // Once cut 0 reaches its hit, the rate becomes clip length over comboDurations[0], so
            // the rest of the swing moves at that cut's ordinary speed.
            if (blow == 0 && !paced && at >= hitAt)
            {
                paced = true;
                Animator animator = GetModelAnimator();
                if (animator)
                {
                    animator.SetFloat("Roll.playbackRate",
                        SasukeAnimator.ClipLength(RinneganBossValues.comboStates[0]) / Mathf.Max(0.05f, RinneganBossValues.comboDurations[0]));
                }
                Util.PlaySound(SasukeSounds.kusanagiSwing, gameObject);
            }

            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);

                // The lunge grows linearly from zero to comboLunges[blow] as the cut nears its
                // hit, then stays there. Only the growth since the last tick is added to root
                // motion. With a lunge of 3 and a hitAt of 0.5, 1.5 units have been pushed in
                // total by 0.25 seconds.
                float share = RinneganBossValues.comboLunges[blow]
                              * Mathf.Clamp01(at / Mathf.Max(0.05f, hitAt));
                if (share > lunged)
                {
                    characterMotor.rootMotion += Forward * (share - lunged);
                    lunged = share;
                }
            }

            if (!struck && at >= hitAt)
            {
                struck = true;
                Strike();
            }

            if (at >= duration)
            {
                if (blow < RinneganBossValues.comboStates.Length - 1)
                {
                    // Returning here keeps this tick from running the new cut's lunge or hit with
                    // the old cut's elapsed time.
                    Next();
                    return;
                }

                recovering = true;
                // Resetting blowStart makes at count the time spent recovering.
                blowStart = fixedAge;
            }
        }

        void Strike()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            bool last = blow == RinneganBossValues.comboStates.Length - 1;
            Vector3 apex = characterBody.corePosition - Forward * 1.5f;
            Vector3 forward = Forward;
            HashSet<HealthComponent> seen = new HashSet<HealthComponent>();

            // The apex sits 1.5 units behind the core, so bodies pressed against him still fall
            // inside the sector.
            int hit = RgStrike.Hit(characterBody,
                body => RgStrike.InSector(apex, forward, 9.5f, RinneganBossValues.comboHalfAngle, body, 6f),
                RinneganBossValues.comboDamages[blow],
                // Light knocks a man off his feet; the last cut hurls.
                body => last ? forward * RinneganBossValues.comboLastForce + Vector3.up * RinneganBossValues.comboLastLift : forward * RinneganBossValues.comboForce,
                DamageTypeCombo.GenericPrimary, 1f, seen, SasukeAssets.hitSparkEffect);

            // The contact noise belongs to the cut itself.
            if (hit <= 0)
            {
                return;
            }
            if (SasukeAssets.kusanagiHitSound)
            {
                EffectManager.SimpleSoundEffect(SasukeAssets.kusanagiHitSound.index, characterBody.corePosition, true);
            }
            foreach (HealthComponent health in seen)
            {
                if (health && health.body)
                {
                    Fx(SasukeAssets.chidoriBurstEffect, health.body.corePosition, 1.5f, true);
                }
            }
            if (last)
            {
                RgStrike.Shake(characterBody.corePosition, 2f, 0.3f, 30f);
            }
        }

        public override void OnExit()
        {
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
