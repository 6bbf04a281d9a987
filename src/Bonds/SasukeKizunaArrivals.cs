using System.Collections.Generic;
using KizunaMod;
using RoR2;
using R2API;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds {
    // Sasuke's half of the bond mesh: partners' signals reach Sasuke, and
    // Sasuke's own signals are raised through the same registry.
    static partial class SasukeKizuna {
        const int fullVolley = 3;
        /// <summary>
        /// Seconds during which a repeat Minato arrival grants nothing to the same Sasuke.
        /// </summary>
        const float arrivalInterval = 1f;         // one grant per interval, not per frame

        /// <summary>
        /// Keyed by the Sasuke body that received the grant, holding the fixed time of that grant;
        /// cleared at each server stage start so dead bodies don't linger.
        /// </summary>
        static readonly Dictionary<CharacterBody, float> lastArrival = new Dictionary<CharacterBody, float>();

        static void InitArrivals() {
            // Partners' hits put latent Susanoo points into every bonded Sasuke's hands.
            Kizuna.On("NarutoSixPaths.Volley", signal => {
                // Only a volley of at least three hits counts; smaller volleys give nothing.
                if (signal.value >= fullVolley) Manifest(signal.source, manifestationsPerKirin);
            });

            Kizuna.On("Minato.Arrived", OnMinatoArrived);

            // Arm hits on a target marked by a bonded Mangekyou partner always crit.
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;

            Stage.onServerStageBegin += stage => lastArrival.Clear();
        }

        static void OnMinatoArrived(Kizuna.Signal signal) {
            const int arrivalPoints = 1;
            foreach (CharacterBody partner in Kizuna.Partners(signal.source, "SasukeRinneganBody")) {
                if (lastArrival.TryGetValue(partner, out float last)
                        && Time.fixedTime - last < arrivalInterval) continue;
                // Stamped only when a grant is made, so skipped arrivals don't extend the window.
                lastArrival[partner] = Time.fixedTime;
                LatentSusanoo.Grant(partner, arrivalPoints);
            }
        }

        static void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo) {
            // Runs only on the server and only upgrades hits that aren't already crits.
            if (NetworkServer.active && self && self.body && damageInfo != null && !damageInfo.crit
                && damageInfo.attacker && SasukeDamage.IsArm(damageInfo)
                && Kizuna.Check("SasukeMangekyou.Marked", self.body)
                && Kizuna.Partners(damageInfo.attacker.GetComponent<CharacterBody>(), "SasukeMangekyouBody").Count > 0) {
                damageInfo.crit = true;
            }
            // Always forwards, so the hook changes crit and nothing else.
            orig(self, damageInfo);
        }
    }
}
