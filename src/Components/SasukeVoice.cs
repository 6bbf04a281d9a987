/*
 * Each frame it checks the body's health and Ogi gauge against their values from the previous
 * frame. It speaks once on death, on a big one-frame health drop at most every 4 seconds, and when
 * the gauge rises past the cast threshold, at most every 30 seconds and not in the first 5.
 */
using RoR2;
using UnityEngine;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Ogi;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Voice lines for death, heavy hits and a filled Ogi gauge.
    public class SasukeVoice : MonoBehaviour {
        /// <summary>
        /// A share of full combined health: with 1000 full, a drop of 150 between two frames
        /// counts.
        /// </summary>
        private const float heavyHit = 0.15f;
        private const float hurtCooldown = 4f;
        private const float readyCooldown = 30f;
        private const float settleTime = 5f;

        private CharacterBody body;
        private HealthComponent health;
        private float born;
        private float lastHealth;
        private int lastGauge;
        /// <summary>
        /// Cleared on death, after which Update returns at once, so the death line plays only once.
        /// </summary>
        private bool wasAlive = true;
        /// <summary>
        /// Starting at -99 keeps the cooldowns from blocking the first lines after spawn.
        /// </summary>
        private float lastHurt = -99f;
        private float lastReady = -99f;

        private void Start() {
            body = GetComponent<CharacterBody>();
            health = GetComponent<HealthComponent>();
            born = Time.time;
            if (health) lastHealth = health.combinedHealth;
            // Seeded here so a gauge already full at start is not taken as a crossing.
            lastGauge = OgiController.Gauge(body);
        }

        private void Update() {
            if (!body || !health || !wasAlive) return;
            if (!health.alive) {
                wasAlive = false;
                StormVoice.Say(gameObject, SasukeVoiceLines.Death, 1f, true);
                return;
            }

            float now = Time.time;
            float current = health.combinedHealth;
            if (lastHealth - current >= heavyHit * health.fullCombinedHealth && now - lastHurt > hurtCooldown) {
                lastHurt = now;
                StormVoice.Say(gameObject, SasukeVoiceLines.Hurt, 1f, false);
            }
            lastHealth = current;

            int gauge = OgiController.Gauge(body);
            if (now - born > settleTime && lastGauge < SasukeStaticValues.castThreshold && gauge >= SasukeStaticValues.castThreshold && now - lastReady > readyCooldown) {
                lastReady = now;
                StormVoice.Say(gameObject, SasukeVoiceLines.OgiReady, 1f, false);
            }
            lastGauge = gauge;
        }
    }
}
