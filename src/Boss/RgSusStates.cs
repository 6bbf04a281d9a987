/*
 * Holds a shared base for the Perfect Susanoo states and one sword swing built on it. The base
 * gives a static slow turn toward the brain's target, the Susanoo chest position and a hand-off to
 * the kneel state. RgSusSlash picks its animation from step and tracks the target until the windup
 * ends. On the server it then hits a forward sector once, and the state ends at 1.5 seconds. step
 * is written to and read from the network, so peers that receive it pick the same swing.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    /// <summary>Base for the states the rival runs while in the Perfect Susanoo.</summary>
    public abstract class RgSusState : RgBossState
    {
        /// <summary>On the authority, turns the Susanoo slowly toward the brain's target,
        /// unless the target is right on top of it.</summary>
        internal static void TurnAfter(bool authority, CharacterBody body, RinneganBossBrain brain)
        {
            // Does nothing unless it runs on the authority with a body, a brain, a character
            // direction and the Susanoo buff all present.
            if (!authority || !body || !brain || !body.characterDirection || !RinneganBoss.IsSusanoo(body)) return;
            CharacterBody victim = brain.Target;
            Vector3 want = victim ? RgStrike.Flat(victim.footPosition - body.footPosition) : Vector3.zero;
            // Within 1 unit on the flat (squared length at most 1), no turn is made, which keeps a
            // target underfoot from spinning the giant.
            if (want.sqrMagnitude <= 1f) return;
            Vector3 now = RgStrike.Flat(body.characterDirection.forward);
            // If the current forward has no flat part, the turn starts from the wanted direction.
            now = now.sqrMagnitude > 0.001f ? now.normalized : want.normalized;
            // The move vector is cleared, so the facing comes only from the forward set below.
            body.characterDirection.moveVector = Vector3.zero;
            // 0.5235988 radians is 30 degrees per second. With a 0.02-second fixed step, that is
            // 0.6 degrees a tick. A max magnitude delta of 0 keeps the vector at unit length.
            body.characterDirection.forward = Vector3.RotateTowards(now, want.normalized,
                0.5235988f * Time.fixedDeltaTime, 0f);
        }

        protected Vector3 Chest { get {
            return ChildAt("SusanooChest", characterBody.corePosition + Vector3.up * 12f);
        } }

        /// <summary>Moves on to the kneel state rather than to the main state.</summary>
        protected void KneelAfter()
        {
            if (isAuthority) outer.SetNextState(new RgSusKneel());
        }
    }

    /// <summary>One Perfect Susanoo sword swing: a wide sector in front of the giant with a
    /// strong knockback.</summary>
    public class RgSusSlash : RgSusState
    {
        /// <summary>
        /// Chooses which slash animation plays, and is sent over the network with the state.
        /// </summary>
        public int step;
        private bool struck;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody victim = TargetBody;
            if (victim) Turn(victim.footPosition, 40f);
            // Abs before the modulo keeps negative steps in range: with three slash states, a step
            // of -4 picks index 1.
            Play(RinneganBossValues.slashStates[Mathf.Abs(step) % RinneganBossValues.slashStates.Length],
                1.5f, 0.1f, "BufferEmpty");
            Say(SasukeVoiceLines.Grunt, 0.5f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            CharacterBody victim = TargetBody;
            if (!struck)
            {
                // The turn stops the instant the sword comes down:
                // the swing goes to where you WERE, not where you are now.
                if (victim) Turn(victim.footPosition, 40f * Time.fixedDeltaTime);
                // Fires once at slashWindup. struck also stops the tracking above at that moment.
                if (fixedAge >= RinneganBossValues.slashWindup)
                {
                    struck = true;
                    Util.PlaySound(SasukeSounds.susanooSwing, gameObject);
                    if (NetworkServer.active)
                    {
                        // The sector's apex is raised 2 units off the feet, and its centre is
                        // captured once so the hit and the effect agree.
                        Vector3 apex = characterBody.footPosition;
                        Vector3 forward = Forward;
                        if (RgStrike.Hit(characterBody, body => RgStrike.InSector(
                            apex + Vector3.up * 2f, forward,
                            RinneganBossValues.slashRadius, RinneganBossValues.slashHalfAngle,
                            body, 16f),
                            RinneganBossValues.slashDamage,
                            body => forward * RinneganBossValues.slashForce + Vector3.up * 700f,
                            DamageTypeCombo.GenericPrimary, 1f, null, SasukeAssets.hitSparkEffect) > 0
                            && SasukeAssets.susanooHitSound)
                        {
                            EffectManager.SimpleSoundEffect(SasukeAssets.susanooHitSound.index, apex, true);
                        }
                        // The sweep effect is grounded at 0.55 of the slash radius ahead of the
                        // feet.
                        Fx(SasukeAssets.susanooSweepEffect,
                            RgStrike.Ground(apex + forward * RinneganBossValues.slashRadius * 0.55f, 6f, 12f), 10f, true);
                        RgStrike.Shake(apex, 1.5f, 0.3f, 60f);
                    }
                }
            }
            // The state ends at 1.5 seconds, the same length as the swing animation.
            if (isAuthority && fixedAge >= 1.5f) outer.SetNextStateToMain();
        }

        public override void OnExit() { Release(0.2f); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Skill; }
        /// <summary>
        /// The read in OnDeserialize must mirror this write order, base data first and then step.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer) { base.OnSerialize(writer); writer.Write(step); }
        public override void OnDeserialize(NetworkReader reader) { base.OnDeserialize(reader); step = reader.ReadInt32(); }
    }
}
