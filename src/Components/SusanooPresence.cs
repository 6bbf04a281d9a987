using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Shows the veil on every client while the body carries the Susanoo buff.
    public class SusanooPresence : MonoBehaviour {
        private CharacterBody body;

        private void Awake() {
            body = GetComponent<CharacterBody>();
        }

        /// <summary>
        /// Runs on every client. Each frame extends the veil 0.15 s, so it lingers briefly after
        /// the buff drops and then fades.
        /// </summary>
        private void Update() {
            if (body && SasukeBuffs.susanooBuff && body.HasBuff(SasukeBuffs.susanooBuff))
                SusanooVeil.Show(gameObject, 0.15f, false);
        }
    }
}
