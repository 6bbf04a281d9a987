/*
 * Freezes a watched attacker for a moment after each of his server-side hits, longer for bigger
 * hits. Init sets the body filter and subscribes the handler only once, so a later Init just swaps
 * the filter. The handler weighs the hit and asks a Freeze component on the attacker to hold.
 * Freeze disables his state machines, stops his animator and pins his velocity to zero for that
 * time, then restores all three.
 */
using System;
using RoR2;
using SasukeRinneganMod.Modules.BaseStates;
using UnityEngine;

namespace SasukeRinneganMod.Modules
{
    // The shared hitstop: a hit by a watched body freezes him for an instant, his state machines, his
    // animator and his motion, a little longer for the heavier hits.
    public static class HitStop
    {
        /// <summary>
        /// Seconds of stop for the weakest and the heaviest hits; other hits fall between them by
        /// weight.
        /// </summary>
        private const float light = 0.04f;
        private const float heavy = 0.1f;

        private static Func<CharacterBody, bool> filter;
        private static bool hooked;

        public static void Init(Func<CharacterBody, bool> bodyFilter)
        {
            filter = bodyFilter;
            if (hooked) return;
            hooked = true;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            if (report == null || report.damageInfo == null || filter == null) return;
            CharacterBody attacker = report.attackerBody;
            if (!attacker || !filter(attacker) || report.damageInfo.procCoefficient <= 0f) return;
            // damage over time never stops him
            if ((report.damageInfo.damageType.damageType & DamageType.DoT) != 0) return;

            // a swing has its own hit pause
            foreach (EntityStateMachine machine in attacker.GetComponents<EntityStateMachine>())
                if (machine.state is BaseMeleeAttack) return;

            // a hit of five times his damage or more gets the longest stop
            float weight = Mathf.Clamp01(report.damageDealt / Mathf.Max(1f, 5f * attacker.damage));
            // With 12 damage, a 12-point hit weighs 0.2 and stops him for 0.04 + 0.2 times 0.06 =
            // 0.052 s, while 60 points or more give the full 0.1 s.
            Freeze freeze = attacker.GetComponent<Freeze>();
            if (!freeze) freeze = attacker.gameObject.AddComponent<Freeze>();
            freeze.Hold(Mathf.Lerp(light, heavy, weight));
        }

        private class Freeze : MonoBehaviour
        {
            private float left;
            private EntityStateMachine[] held = new EntityStateMachine[0];
            private Animator animator;
            private float animatorSpeed = 1f;
            private Vector3 velocity;

            public void Hold(float duration)
            {
                // A hit during a stop only lengthens it to the larger of the two times; a new
                // snapshot here would record the disabled machines and the zero animator speed,
                // and then restore those.
                if (left > 0f)
                {
                    left = Mathf.Max(left, duration);
                    return;
                }
                left = duration;

                // a disabled machine does not run, so its state's age stands still
                held = GetComponents<EntityStateMachine>();
                foreach (EntityStateMachine machine in held) machine.enabled = false;

                ModelLocator modelLocator = GetComponent<ModelLocator>();
                animator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<Animator>() : null;
                if (animator)
                {
                    animatorSpeed = animator.speed;
                    animator.speed = 0f;
                }

                CharacterMotor motor = GetComponent<CharacterMotor>();
                // The velocity at the hit is saved and handed back on release, so the stop pauses
                // motion without cancelling it.
                if (motor) velocity = motor.velocity;
            }

            private void FixedUpdate()
            {
                if (left <= 0f) return;
                CharacterMotor motor = GetComponent<CharacterMotor>();
                // Counts down in fixed steps and zeroes velocity on each tick until the time runs
                // out.
                left -= Time.fixedDeltaTime;
                if (left > 0f)
                {
                    if (motor) motor.velocity = Vector3.zero;
                    return;
                }
                Release(motor);
            }

            private void OnDisable()
            {
                // Releasing here keeps his machines and animator from staying frozen if the
                // component is disabled or destroyed during a stop.
                if (left > 0f) Release(GetComponent<CharacterMotor>());
            }

            private void Release(CharacterMotor motor)
            {
                left = 0f;
                // Machines destroyed during the stop are skipped.
                foreach (EntityStateMachine machine in held) if (machine) machine.enabled = true;
                held = new EntityStateMachine[0];
                if (animator) animator.speed = animatorSpeed;
                if (motor) motor.velocity = velocity;
            }
        }
    }
}
