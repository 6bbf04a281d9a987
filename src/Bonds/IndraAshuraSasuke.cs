namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    using SasukeRinneganMod.Modules;
    using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
    using KizunaMod;
    using RoR2;
    using UnityEngine;

    /// <summary>
    /// One part of a paired finisher: a giant spirit archer rises behind him, draws, looses an
    /// arrow at the partner's heart, then a lightning burst closes it.
    /// </summary>
    public class IndraAshuraSasuke : RinneganKizunaPart
    {
        private const float riseTime = 0.55f;
        private const float riseFrom = 6f;

        /// <summary>
        /// Length in seconds of the Draw clip at speed 1; Rise divides it by the time left before
        /// "charge" so the draw ends as the lightning gathers.
        /// </summary>
        private const float drawLength = 1.2666667f;
        private const float pullLength = 0.3f;
        private const float flightHeight = 1.5f;

        private static readonly int intensityId =
            Shader.PropertyToID("_Intensity");

        private GameObject susanoo;
        private Animator susanooAnimator;
        private Transform bowHand;
        private Renderer[] renderers;
        private MaterialPropertyBlock block;
        private Vector3 susanooSpot;
        private float scale;

        private bool pulled;
        private bool faded;
        /// <summary>
        /// Shared by both spark loops; they cover the disjoint windows charge..loose and
        /// impact..burst, so one timer paces both.
        /// </summary>
        private float nextGather;

        private const float gatherInterval = 0.13f;
        /// <summary>
        /// Negative until Rise has run; Update moves and fades the giant only once this is set.
        /// </summary>
        private float risenAt = -1f;

        /// <summary>
        /// The point the arrow flies to and bursts at, 1.5 units above the target.
        /// </summary>
        private Vector3 Heart { get { return target + Vector3.up * flightHeight; } }

        public override void OnEnter()
        {
            base.OnEnter();
            // Without a combo table every timing lookup would fail, so the part stays idle.
            if (combo == null) return;
            scale = combo["giantScale"];
            StepTo(Frame(combo["standSide"], -combo["standDistance"], 0f), forward);
            // Snapped to the ground so the giant stands on terrain rather than floating at the
            // framed height.
            susanooSpot = Kizuna.Ground(
                Frame(combo["giantSide"], -combo["standDistance"] - combo["giantBack"], 0f),
                6f, 12f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();

            if (Passed("call")) Call();
            if (Passed("rise")) Rise();

            // Starts the Pull blend pullLength before "loose", so the Pull clip is under way when
            // Loose cuts to the release.
            if (!pulled && susanooAnimator && fixedAge >= combo["loose"] - pullLength)
            {
                pulled = true;
                susanooAnimator.speed = 1f;
                susanooAnimator.CrossFadeInFixedTime("Pull", 0.08f);
            }

            if (Passed("charge")) Charge();

            // Lightning gathering on the drawn arrow.
            if (bowHand && fixedAge >= combo["charge"] &&
                fixedAge < combo["loose"] && fixedAge >= nextGather)
            {
                nextGather = fixedAge + gatherInterval;
                Vector3 tip = bowHand.position + bowHand.forward * 3f * scale;
                LightningBolt.Create(tip + Vector3.up * 26f +
                                     Random.insideUnitSphere * 7f, tip, pullLength, 0.18f,
                                     true, true);
            }

            if (Passed("loose")) Loose();
            if (Passed("impact")) Pierce();

            // Where the star sits afterwards, sparking.
            if (fixedAge >= combo["impact"] && fixedAge < combo["burst"] &&
                fixedAge >= nextGather)
            {
                nextGather = fixedAge + 0.104f;
                Vector3 on = Heart + Random.insideUnitSphere * 3.5f;
                Vector3 rise = Heart + Random.onUnitSphere * 5f;
                LightningBolt.Create(on, rise, 0.35f, 0.16f, true, Random.value < 0.4f);
            }

            if (Passed("burst")) Last();
            // Runs once, 0.35 s after the burst; LetGo sets faded and clears the giant so this
            // does not repeat.
            if (!faded && fixedAge >= combo["burst"] + 0.35f)
                LetGo(0.6f);
        }

        private void Call()
        {
            PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.6f, 0.08f);
            RinneganEye.Flare(gameObject, combo["loose"] - combo["call"]);
            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Susanoo, 1f, true);
        }

        private void Rise()
        {
            if (!SasukeAssets.indraSusanooPrefab) return;
            // Flattened to the horizontal so the giant only turns about its vertical axis; the
            // pitch is added separately below.
            Vector3 face = Kizuna.Level(target - susanooSpot, forward);

            // Pitched so the bow, held at its hand's height, points at the heart.
            Transform gesture = SasukeAssets.indraSusanooPrefab.transform.Find("BowHand");
            // Falls back to 4.5 units when the prefab has no BowHand child; either way it is
            // multiplied by the giant's scale.
            float up = (gesture ? gesture.localPosition.y : 4.5f) * scale;
            // At least 6 units so a partner standing almost under the giant cannot produce a
            // near-vertical aim.
            float reach =
                Mathf.Max(6f, Vector3.Distance(
                    new Vector3(susanooSpot.x, 0f, susanooSpot.z),
                    new Vector3(target.x, 0f, target.z)));
            // Example: up 9, spot and target at equal height, flight 1.5, reach 20 gives
            // atan2(7.5, 20) ≈ 20.6°, inside the -10..25 clamp.
            float pitch = Mathf.Clamp(
                Mathf.Atan2(up + susanooSpot.y - target.y - flightHeight, reach) *
                Mathf.Rad2Deg, -10f, 25f);

            // Created riseFrom × scale below its spot; Update lifts it into place over riseTime.
            susanoo = Object.Instantiate(SasukeAssets.indraSusanooPrefab,
                susanooSpot - Vector3.up * riseFrom * scale,
                Quaternion.LookRotation(face) * Quaternion.Euler(pitch, 0f, 0f));
            susanoo.transform.localScale = Vector3.one * scale;
            susanooAnimator = susanoo.GetComponentInChildren<Animator>();
            bowHand = susanoo.transform.Find("BowHand");
            renderers = susanoo.GetComponentsInChildren<Renderer>(true);
            block = new MaterialPropertyBlock();

            if (susanooAnimator)
            {
                // Example: charge - rise = 0.6 s gives speed 1.2666667 / 0.6 ≈ 2.11; the divisor
                // never drops below pullLength, so a zero gap cannot divide by zero.
                susanooAnimator.speed = drawLength /
                    Mathf.Max(pullLength, combo["charge"] - combo["rise"]);
                susanooAnimator.Play("Draw", 0, 0f);
            }
            risenAt = age;
            // Starts invisible so the fade-in in Update begins from nothing.
            Fade(0f);
            Shake(susanooSpot, 2f, 0.85f, 60f);
        }

        private void Charge()
        {
            if (!bowHand) return;
            Vector3 tip = bowHand.position;
            Vector3 far = tip + bowHand.forward * 6f * scale;
            LightningBolt.Create(tip, far, 0.6f, 0.4f, true, true);
            LightningBolt.Create(tip, far, pullLength, 0.5f, true, false);
            Spawn(SasukeAssets.arrowBurstEffect,
                  tip + bowHand.forward * 3f * scale, 2.2f);
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
        }

        private void Loose()
        {
            Vector3 tip = bowHand ? bowHand.position
                                  : characterBody.corePosition + Vector3.up * 6f;
            // Kept at least 0.08 s so the arrow and its bolts always have a positive flight time.
            float flight = Mathf.Max(0.08f, combo["impact"] - combo["loose"]);

            if (susanooAnimator)
            {
                susanooAnimator.speed = 1f;
                susanooAnimator.CrossFadeInFixedTime("Loose", 0.03f);
            }

            // The arrow he has been drawing is the one that goes.
            if (SasukeAssets.indraArrowPrefab)
            {
                // Aimed along Heart - tip; the safe look rotation handles a tip that already sits
                // on the heart.
                GameObject shot = Object.Instantiate(SasukeAssets.indraArrowPrefab, tip,
                    Util.QuaternionSafeLookRotation(Heart - tip));
                shot.transform.localScale *= scale;
                ArrowShot.Loose(shot.transform, Heart, flight);
            }
            LightningBolt.Create(tip, Heart, 0.9f, flight + pullLength, true, true);
            LightningBolt.Create(tip, Heart, 0.4f, flight + 0.4f, true, false);
            PlayCrossfade("Gesture, Override", "IndraRelease", "ThrowBomb.playbackRate", 0.8f, 0.05f);
            Util.PlaySound(SasukeSounds.arrowLoose, gameObject);
            Shake(tip, 3f, 0.3f, 70f);
        }

        private void Pierce()
        {
            // The arrow's burst at the heart: rays racing out, the ground
            // shaking, the blast stunning everyone in reach.
            Spawn(SasukeAssets.arrowBurstEffect, Heart, combo["shurikenRadius"] * 0.7f);
            // Four rays at 45°, 135°, 225° and 315° from forward, alternating the last bolt flag.
            for (int i = 0; i < 4; i++)
                LightningBolt.Create(Heart, Heart + Quaternion.Euler(0f, 90f * i + 45f, 0f) *
                    forward * combo["shurikenRadius"] * 0.8f, 0.5f, 0.3f, true, i % 2 == 0);
            Shake(target, 3.5f, 0.3f, combo.radius * 4f);
            Strike(Heart, combo["shurikenRadius"], combo["arrowDamage"], 800f, 1f, true, false);
        }

        private void Last()
        {
            FinalStrike(Vector3.down * 1200f);
            Spawn(SasukeAssets.arrowBurstEffect, Heart, combo.radius * 0.85f);
            // Six bolts fall 40 units onto grounded points at 60° steps, offset 15° from forward,
            // on a ring of 0.6 × radius.
            for (int i = 0; i < 6; i++)
            {
                Vector3 at = Kizuna.Ground(target + Quaternion.Euler(0f, 60f * i + 15f, 0f) *
                    forward * (combo.radius * 0.6f), 3f, 8f);
                LightningBolt.Create(at + Vector3.up * 40f + Random.insideUnitSphere * 5f,
                                     at, 0.6f, 0.45f, true, i % 2 == 0);
            }
            Util.PlaySound(SasukeSounds.arrowBurst, gameObject);
            PlayCrossfade("Gesture, Override", "BufferEmpty", pullLength);
        }

        public override void Update()
        {
            base.Update();
            if (!susanoo || risenAt < 0f) return;

            // Example: 0.275 s after rising, t = 0.5, so the giant sits (1 - 0.5)² = 0.25 of its
            // drop below the spot.
            float t = Mathf.Clamp01((age - risenAt) / riseTime);

            // Fast off the ground, slowing as it settles into place.
            susanoo.transform.position = susanooSpot -
                Vector3.up * riseFrom * scale * (1f - t) * (1f - t);

            // Fades in while it rises, and is left solid after.
            if (age - risenAt <= riseTime + 0.1f) Fade(t);
        }

        private void Fade(float intensity)
        {
            if (renderers == null) return;
            block.SetFloat(intensityId, intensity);
            foreach (Renderer part in renderers)
                if (part && !(part is ParticleSystemRenderer) &&
                    !(part is LineRenderer))
                    part.SetPropertyBlock(block);
        }

        /// <summary>
        /// Hands the giant to SceneryFade and forgets it, so Update and later frames no longer
        /// touch it.
        /// </summary>
        private void LetGo(float seconds)
        {
            faded = true;
            if (susanoo) SceneryFade.Begin(susanoo, seconds);
            susanoo = null;
            susanooAnimator = null;
            bowHand = null;
        }

        public override void OnExit()
        {
            // Also the path when the state ends early; does nothing more if LetGo already ran.
            LetGo(pullLength);
            base.OnExit();
        }
    }
}
