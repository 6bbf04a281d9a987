/*
 * Runs the boss's lightning dash in three phases chosen by two flags. First a windup holds him in
 * place and tracks the target. Then a leap along a planned path sets his feet each tick. Last
 * comes a recovery after the landing burst. Dash fixes the end point and the path once; Land deals
 * damage on the server and ignites every body the burst hit. The authority then hands off to
 * RgBossRest for 1.5 seconds, and OnExit clears the charge even if the state ends early.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    // The same stance as the player's Chidori: charge, dash, burst on landing.
    public class RgBossChidori : RgBossState
    {
        bool dashing;
        bool landed;
        Vector3 to;
        /// <summary>
        /// Planned once in Dash and then sampled by FixedUpdate, with t running from 0 to 1 over
        /// way.Duration, so the leap is driven by position rather than by velocity.
        /// </summary>
        KizunaMod.KizunaLeap way;
        float dashAt;
        float landedAt;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("ChidoriStart", RinneganBossValues.chidoriWindup, 0.05f);
            SasukeCast.Get(gameObject).Light(GetModelChildLocator(), SasukeAssets.blackChidoriPrefab, "ChidoriPoint");
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
            Say(SasukeVoiceLines.Chidori);

            CharacterBody aim = TargetBody;
            if (aim)
            {
                Face(aim.footPosition);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!dashing)
            {
                Hold();
                CharacterBody aim = TargetBody;
                if (aim)
                {
                    Face(aim.footPosition);
                }

                if (fixedAge >= RinneganBossValues.chidoriWindup)
                {
                    // aim may be null here; Dash then aims 20 units ahead of him.
                    Dash(aim);
                }
                return;
            }

            if (!landed)
            {
                // Time since the dash began, as a share of the path's duration, clamped so the
                // last sample is exactly the end point; when t reaches 1 the landing fires on the
                // same tick.
                float t = Mathf.Clamp01((fixedAge - dashAt) / way.Duration);
                PlaceFeet(way.At(t));
                if (t >= 1f)
                {
                    Land();
                }
                return;
            }

            Hold();
            if (isAuthority && fixedAge - landedAt >= 0.8f)
            {
                outer.SetNextState(new RgBossRest { duration = 1.5f });
            }
        }

        void Dash(CharacterBody aim)
        {
            dashing = true;
            dashAt = fixedAge;

            Vector3 wanted = aim
                ? RgStrike.Ground(aim.footPosition, 2f, 40f)
                : characterBody.footPosition + Forward * 20f;
            to = Short(characterBody.footPosition, wanted);
            way = KizunaMod.KizunaLeap.Plan(characterBody.footPosition, to, RinneganBossValues.chidoriSpeed, 0.15f, 0.8f, 1f);

            Face(to);
            Play("ChidoriDash", way.Duration, 0.03f);
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);

            // Only the authority moves the motor; forcing it off the ground for 0.2 seconds lets
            // the path lift his feet at the start of the leap.
            if (isAuthority && characterMotor)
            {
                characterMotor.Motor.ForceUnground(0.2f);
            }
        }

        void Land()
        {
            landed = true;
            landedAt = fixedAge;
            PlaceFeet(to);
            Play("ChidoriEnd", 0.7f, 0.05f);
            SasukeCast.Get(gameObject).Clear();

            // The burst and the sound are local effects on every machine that runs this state;
            // only the damage below is limited to the server.
            Fx(SasukeAssets.blackChidoriBurstEffect, to + Vector3.up, 5f, false);
            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);

            if (!NetworkServer.active)
            {
                return;
            }

            // Filled by RgStrike.Hit with the health components it struck, so the burn goes only
            // to bodies the burst actually reached.
            HashSet<HealthComponent> seen = new HashSet<HealthComponent>();
            RgStrike.Hit(characterBody,
                body => RgStrike.InCircle(to, RinneganBossValues.chidoriRadius, body, 6f, 3f),
                RinneganBossValues.chidoriDamage,
                RgStrike.Away(to, 1800f, 700f),
                DamageTypeCombo.GenericSecondary, 1f, seen, SasukeAssets.hitSparkEffect);

            foreach (HealthComponent health in seen)
            {
                if (health && health.body)
                {
                    AmaterasuBurn.Ignite(health.body, characterBody);
                }
            }
            RgStrike.Shake(to, 2f, 0.3f, 50f);
        }

        public override void OnExit()
        {
            SasukeCast.Get(gameObject).Clear();
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
