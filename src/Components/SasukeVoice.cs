using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Ogi;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Voice lines on his own body: death, a heavy hit (on a cooldown), and the gauge first crossing 50 after
    // the body has settled (on a longer cooldown).
    public class SasukeVoice : MonoBehaviour {
        const float heavyHit = 0.15f, hurtCooldown = 4f, readyCooldown = 30f, settleTime = 5f;

        CharacterBody body;
        HealthComponent health;
        float born;
        float lastHealth;
        int lastGauge;
        bool wasAlive = true;
        /// <summary>
        /// -99 lets the first hurt or ready line play immediately.
        /// </summary>
        float lastHurt = -99f, lastReady = -99f;

        void Start()
        {
            body = GetComponent<CharacterBody>();
            health = GetComponent<HealthComponent>();
            born = Time.time;
            if (health) lastHealth = health.combinedHealth;
            lastGauge = OgiController.Gauge(body);
        }

        void Update()
        {
            if (!body || !health || !wasAlive) return;
            // wasAlive stays false after this, so the death line plays once and Update does
            // nothing more.
            if (!health.alive) { wasAlive = false; StormVoice.Say(gameObject, SasukeVoiceLines.Death, 1f, true); return; }

            float now = Time.time;
            float h = health.combinedHealth;
            // Compares against last frame's health. With 500 full combined health, a drop of 75 or
            // more in one frame counts.
            if (lastHealth - h >= heavyHit * health.fullCombinedHealth && now - lastHurt > hurtCooldown) {
                lastHurt = now;
                StormVoice.Say(gameObject, SasukeVoiceLines.Hurt, 1f, false);
            }
            lastHealth = h;

            int g = OgiController.Gauge(body);
            // Only an upward crossing of 50 counts, and never within settleTime of Start.
            if (now - born > settleTime && lastGauge < 50 && g >= 50 && now - lastReady > readyCooldown) {
                lastReady = now;
                StormVoice.Say(gameObject, SasukeVoiceLines.OgiReady, 1f, false);
            }
            lastGauge = g;
        }
    }

    // Says the lobby line a moment after the character-select preview is shown.
    public class SasukeLobbyVoice : MonoBehaviour {
        const float delay = 0.25f;
        float shownAt;
        bool said;
        /// <summary>
        /// Unscaled time, so the delay still runs when the time scale is zero.
        /// </summary>
        void OnEnable() { shownAt = Time.unscaledTime; said = false; }
        void OnDisable() => SasukeRinneganMod.Modules.VoiceBox.Hush(gameObject); // character select clears any voice before the next choice
        void Update() {
            if (said || Time.unscaledTime - shownAt < delay) return;
            said = true;
            // Only for the local player's own preview.
            var slot = GetComponentInParent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
            // A slot without a network user still speaks. Only another player's preview stays
            // silent.
            if (slot && slot.networkUser && !slot.networkUser.isLocalPlayer) return;
            SasukeRinneganMod.Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Lobby, 1f, true);
        }
    }
}
