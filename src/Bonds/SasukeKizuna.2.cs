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
    static class SasukeKizuna {
        const int manifestationsPerKirin = 1;
        const int kirinBoltsPerManifestation = 4;
        const int manifestationsPerSageArt = 2;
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

        public static void Init() {
            Kizuna.RegisterCharacter("SasukeRinneganBody", body => SasukeBuffs.indraBuff && body.HasBuff(SasukeBuffs.indraBuff), CreateChargeEffect());

            Kizuna.RegisterPart<IndraAshuraSasuke>("IndraAshura", "SasukeRinneganBody");
            Kizuna.RegisterPart<ChibakuKirinSasuke>("ChibakuKirin", "SasukeRinneganBody");
            Kizuna.RegisterPart<KagutsuchiBladeSasuke>("KagutsuchiBlade", "SasukeRinneganBody");
            Kizuna.RegisterPart<ShadowSwapSasuke>("ShadowSwap", "SasukeRinneganBody");
            Kizuna.RegisterPart<SwapShurikenSasuke>("SwapShuriken", "SasukeRinneganBody");
            Kizuna.RegisterPart<OutOfTimeSasuke>("OutOfTime", "SasukeRinneganBody");

            global::SasukeRinneganMod.Modules.Content.AddEntityState(typeof(IndraAshuraSasuke));
            global::SasukeRinneganMod.Modules.Content.AddEntityState(typeof(ChibakuKirinSasuke));
            global::SasukeRinneganMod.Modules.Content.AddEntityState(typeof(KagutsuchiBladeSasuke));
            global::SasukeRinneganMod.Modules.Content.AddEntityState(typeof(ShadowSwapSasuke));
            global::SasukeRinneganMod.Modules.Content.AddEntityState(typeof(SwapShurikenSasuke));
            global::SasukeRinneganMod.Modules.Content.AddEntityState(typeof(OutOfTimeSasuke));

            Kizuna.RegisterCheck("SasukeRinnegan.Burning", body => SasukeBuffs.amaterasuBuff && body.HasBuff(SasukeBuffs.amaterasuBuff));

            RinneganValley.Register();

            // Partners' hits put latent Susanoo points into every bonded Sasuke's hands.
            Kizuna.On("NarutoSixPaths.Volley", signal => {
                // Only a volley of at least three hits counts; smaller volleys give nothing.
                if (signal.value >= fullVolley) Manifest(signal.source, manifestationsPerKirin);
            });
            Kizuna.On("SasukeShippuden.Kirin", signal =>
                Manifest(signal.source, manifestationsPerKirin + Mathf.FloorToInt(signal.value / kirinBoltsPerManifestation)));
            Kizuna.On("NarutoShippuden.Rasengan", signal => Manifest(signal.source, 1));
            Kizuna.On("NarutoSage.ArtHit", signal => Manifest(signal.source, manifestationsPerSageArt));

            Kizuna.On("Minato.Arrived", OnMinatoArrived);

            // Arm hits on a target marked by a bonded Mangekyou partner always crit.
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;

            Stage.onServerStageBegin += stage => lastArrival.Clear();
        }

        static GameObject CreateChargeEffect() {
            if (!SasukeAssets.swapEffect) return null;
            GameObject effect = PrefabAPI.InstantiateClone(SasukeAssets.swapEffect, "KizunaChargeSasukeRinnegan", false);
            EffectComponent effectComponent = effect.GetComponent<EffectComponent>();
            // Follows the referenced transform instead of being placed once, so the flash stays on
            // the moving body.
            effectComponent.parentToReferencedTransform = true;
            effectComponent.positionAtReferencedTransform = false;
            effectComponent.applyScale = false;
            effect.transform.localScale = Vector3.one * 1.6f;
            DestroyOnTimer timer = effect.GetComponent<DestroyOnTimer>();
            if (timer) timer.duration = 1.2f;
            global::SasukeRinneganMod.Modules.Content.CreateAndAddEffectDef(effect);
            return effect;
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

        static void Manifest(CharacterBody partner, int points) {
            foreach (CharacterBody sasuke in Kizuna.Partners(partner, "SasukeRinneganBody"))
                LatentSusanoo.Grant(sasuke, points);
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

        public static void SusanooBlowLanded(CharacterBody sasuke, Vector3 point) {
            Kizuna.Raise("SasukeRinnegan.SusanooBlow", sasuke, point);
        }

        public static void ChibakuCast(CharacterBody sasuke, Vector3 core) {
            Kizuna.Raise("SasukeRinnegan.Chibaku", sasuke, core);
        }

        public static void ChibakuCaught(CharacterBody sasuke, CharacterBody enemy) {
            Kizuna.Raise("SasukeRinnegan.ChibakuCaught", new Kizuna.Signal {
                source = sasuke, other = enemy, point = enemy ? enemy.corePosition : Vector3.zero
            });
        }

        public static void AmaterasuLanded(DamageReport report) {
            // Friendly hits raise no signal.
            if (report.attackerTeamIndex == report.victimTeamIndex) return;
            // A hit from the utility damage source is flagged as killing via value 1.
            bool killing = (report.damageInfo.damageType.damageSource & DamageSource.Utility) != 0;
            Kizuna.Raise("SasukeRinnegan.AmaterasuHit", new Kizuna.Signal {
                source = report.attackerBody, other = report.victimBody,
                point = report.victimBody.corePosition, value = killing ? 1f : 0f
            });
        }
    }

    // Shadow Swap: Sasuke swaps behind the target, dashes at it with a black
    // trail and afterimages, grinds it with lightning ticks and ends in a burst.
    public class ShadowSwapSasuke : RinneganKizunaPart {
        /// <summary>
        /// Also reused as a playback-rate and duration factor in the eye and clash animations.
        /// </summary>
        const float stopShort = 1.2f; // one arm's reach off the target, never inside them
        const float afterimageInterval = 0.05f;

        Vector3 stand, behind;
        bool charging, struck;
        float nextAfterimage;
        GameObject trail;

        int ticks, ticksDone;

        public override void OnEnter() {
            base.OnEnter();
            if (combo == null) return;
            // At least one tick, so the increment division below never divides by zero.
            ticks = Mathf.Max(1, Mathf.RoundToInt(combo["ticks"]));
            stand = StepTo(KizunaCombos.SwapStand(combo, target, forward, false), forward);
            behind = KizunaCombos.SwapBehind(combo, target, forward);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (combo == null) return;

            if (Passed("chidori")) { LightChidori(false); PlayCrossfade("FullBody, Override", "ChidoriStart", "Roll.playbackRate", combo["eye"] - combo["chidori"], 0.06f); StormVoice.Say(gameObject, SasukeVoiceLines.Chidori, 1f, true); }
            if (Passed("eye")) { RinneganEye.Flare(gameObject, combo["swap"] - combo["eye"] + 0.3f); PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", stopShort, 0.08f); StormVoice.Say(gameObject, SasukeVoiceLines.Grunt, 1f, true); }
            if (Passed("swap")) Swap();
            if (charging && !struck && fixedAge >= combo["clash"]) Clash();

            // Ticks spread evenly between the clash and the burst.
            float increment = (combo["burst"] - combo["clash"]) / ticks;
            while (ticksDone < ticks && fixedAge >= combo["clash"] + increment * (ticksDone + 0.5f)) Grind(++ticksDone);

            if (Passed("burst")) Last();

            if (charging && !struck) {
                // Sized so the dash covers the behind-to-target distance by the clash; the 0.1s
                // floor keeps the speed finite if clash and swap coincide.
                float speed = Vector3.Distance(behind, target) / Mathf.Max(0.1f, combo["clash"] - combo["swap"]);
                MoveToward(target - (target - behind).normalized * stopShort, speed);
                if (fixedAge >= nextAfterimage) {
                    nextAfterimage = fixedAge + afterimageInterval;
                    Afterimage.Spawn(gameObject, new Color(0.8f, 0.78f, 1f), new Color(0.02f, 0.01f, 0.04f, 0.6f));
                }
            } else Hold();
        }

        void Swap() {
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.05f);

            // The two folds mark the points passed through in the swap before he reappears behind
            // the target.
            Fold(KizunaCombos.SwapOver(combo, target) + Vector3.up, 1.3f);
            Fold(KizunaCombos.SwapStand(combo, target, forward, true) + Vector3.up, 1.1f);
            StepTo(behind, target - behind);
            charging = true;
            PlayCrossfade("FullBody, Override", "ChidoriDash", 0.03f);
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);

            Transform chest = FindModelChild("Chest");
            if (chest && SasukeAssets.blackDashTrailPrefab) {
                trail = Object.Instantiate(SasukeAssets.blackDashTrailPrefab, chest);
                trail.transform.localPosition = Vector3.zero;
            }
        }

        void Clash() {
            struck = true;
            ReleaseTrail();

            PlayCrossfade("FullBody, Override", "ChidoriEnd", "Roll.playbackRate", (combo["burst"] - combo["clash"]) * stopShort, 0.04f);

            Spawn(SasukeAssets.blackChidoriBurstEffect, target + Vector3.up, combo["tickRadius"] * 0.5f);
            Shake(target, 3f, 0.25f, combo.radius * 4f);
            Strike(target + Vector3.up, combo["tickRadius"], combo["tickDamage"], 300f, 1f, true, false);
        }

        // One lightning tick: a bolt from the target down to the ground around it.
        void Grind(int index) {
            // Each tick rotates 72 degrees, so five consecutive ticks go once around the target.
            Vector3 direction = Quaternion.AngleAxis(72f * index, Vector3.up) * forward;
            Vector3 groundPoint = KizunaMod.Kizuna.Ground(target + direction * combo["tickRadius"] * 0.7f, 3f, 6f);
            LightningBolt.Create(target + Vector3.up, groundPoint + Vector3.up * 0.3f, 0.25f, 0.25f, true, true);

            // Crackle on odd ticks only, halving the sound rate.
            if (index % 2 == 1)
                Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);

            Strike(target + Vector3.up, combo["tickRadius"], combo["tickDamage"], -200f, 0.5f, false, false);
        }

        // The burst: a final strike and five bolts, 72deg apart, around the target.
        void Last() {
            ClearChidori();

            FinalStrike(Vector3.up * 800f, false);

            Spawn(SasukeAssets.blackChidoriBurstEffect, target + Vector3.up, combo.radius * 0.5f);

            for (int i = 0; i < 5; i++) {
                Vector3 spread = Quaternion.Euler(0f, 72f * i, 0f) * forward * (combo.radius * 0.45f);
                Vector3 ground = KizunaMod.Kizuna.Ground(target + spread, 3f, 6f);
                LightningBolt.Create(target + Vector3.up, ground + Vector3.up * 0.3f, 0.4f, 0.35f, true, true);
            }
        }

        void ReleaseTrail() {
            if (!trail) return;
            // Detached keeping its world position, so the trail fades where it was laid instead of
            // following him.
            trail.transform.SetParent(null, true); // left behind, not dragged along
            TrailRenderer fade = trail.GetComponent<TrailRenderer>();
            if (fade) fade.emitting = false;
            // Destroyed only after the existing trail has had time to fade; 0.5s when there is no
            // TrailRenderer.
            Object.Destroy(trail, fade ? fade.time + 0.1f : 0.5f);
            trail = null;
        }

        /// <summary>
        /// Released on exit too, so an interrupted move doesn't leave the trail parented to the
        /// chest.
        /// </summary>
        public override void OnExit() { ReleaseTrail(); base.OnExit(); }
    }

    // Swap Shuriken: Sasuke swaps into the sky above the target, dives
    // onto it with a black trail and lands a final slam.
    public class SwapShurikenSasuke : RinneganKizunaPart {
        bool up;
        GameObject trail;

        Vector3 Sky => target + Vector3.up * combo["skyHeight"];

        public override void OnEnter() {
            base.OnEnter();
            if (combo == null) return;
            StepTo(target, -forward);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (combo == null) return;

            if (Passed("ribs")) { SusanooVeil.Show(gameObject, combo["swap"] - combo["ribs"], false); Util.PlaySound(SasukeSounds.susanooRise, gameObject); }
            if (Passed("eye")) { RinneganEye.Flare(gameObject, 0.8f); PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.2f, 0.06f); StormVoice.Say(gameObject, SasukeVoiceLines.Grunt, 1f, true); }
            if (Passed("swap")) Swap();
            if (Passed("dive")) Dive();
            if (Passed("explode")) Land();

            if (!up) Hold();
            else if (fixedAge < combo["dive"]) Hover();
            else if (fixedAge < combo["explode"]) {
                // Linear descent from Sky to the target between dive and explode; the 0.05s floor
                // stops a division by zero when the two coincide.
                Track(Vector3.Lerp(Sky, target, (fixedAge - combo["dive"]) / Mathf.Max(0.05f, combo["explode"] - combo["dive"])), 150f);
            }
            else Hold(); // aloft until the ground takes it
        }

        void Swap() {
            up = true;
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.1f);
            // The up flag set just before switches FixedUpdate from holding to hovering.
            StepInto(Sky);

            Fold(target + Vector3.up * combo["sphereHeight"], 2f);
            PlayCrossfade("FullBody, Override", "DiveStart", "Roll.playbackRate", 0.5f, 0.05f);
        }

        void Dive() {
            PlayCrossfade("FullBody, Override", "DiveFall", 0.05f);
            // For the whole dive and the beat after it lands.
            SusanooVeil.Show(gameObject, combo["explode"] - combo["dive"] + 0.4f, false);
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Dive, 1f, true);

            Transform chest = FindModelChild("Chest");
            if (chest && SasukeAssets.blackDashTrailPrefab) {
                trail = Object.Instantiate(SasukeAssets.blackDashTrailPrefab, chest);
                trail.transform.localPosition = Vector3.zero;
            }
        }

        void Land() {
            ReleaseTrail();
            PlayCrossfade("FullBody, Override", "DiveLand", "Roll.playbackRate", 0.9f, 0.04f);
            Spawn(SasukeAssets.susanooSlamEffect, target, Quaternion.LookRotation(-forward), 1f);
            Spawn(SasukeAssets.susanooImpactEffect, target, combo.radius * 0.55f);
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            Shake(target, 5f, 0.6f, combo.radius * 4f);

            FinalStrike(Vector3.up * 1500f, false);
        }

        void ReleaseTrail() {
            if (!trail) return;
            trail.transform.SetParent(null, true);
            TrailRenderer fade = trail.GetComponent<TrailRenderer>();
            if (fade) fade.emitting = false;
            Object.Destroy(trail, fade ? fade.time + 0.1f : 0.5f);
            trail = null;
        }

        public override void OnExit() { ReleaseTrail(); base.OnExit(); }
    }
}
