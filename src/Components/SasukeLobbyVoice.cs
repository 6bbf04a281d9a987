/*
 * Waits a quarter second of unscaled time after each enable, speaks one lobby line, and silences
 * the object on disable.
 */
using RoR2.SurvivorMannequins;
using UnityEngine;
using SasukeRinneganMod.Modules;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Plays the lobby line shortly after the mannequin appears, only for the local player's own slot.
    public class SasukeLobbyVoice : MonoBehaviour {
        private const float delay = 0.25f;

        private float shownAt;
        private bool said;

        private void OnEnable() {
            // Unscaled time, so a changed timescale does not stretch the delay.
            shownAt = Time.unscaledTime;
            said = false;
        }

        private void OnDisable() {
            VoiceBox.Hush(gameObject);
        }

        private void Update() {
            if (said || Time.unscaledTime - shownAt < delay) return;
            // Set before the ownership check, so each enable gets one attempt.
            said = true;
            SurvivorMannequinSlotController slot = GetComponentInParent<SurvivorMannequinSlotController>();
            // With no slot controller or no network user, the line still plays.
            if (slot && slot.networkUser && !slot.networkUser.isLocalPlayer) return;
            StormVoice.Say(gameObject, SasukeVoiceLines.Lobby, 1f, true);
        }
    }
}
