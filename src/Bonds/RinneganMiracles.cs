using System;
using System.Collections.Generic;
using KizunaMod;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    // The moon cast: the moon grows to size while everything in reach is held,
    // then it falls and breaks on the earth.
    public class IceMoonSasuke : RinneganKizunaPart
    {
        private const float growTime = 1.2f;
        private const float turnSpeed = 25f;

        private GameObject moon;
        private Transform rock;
        private bool held;

        public override void OnEnter()
        {
            base.OnEnter();

            if (combo == null) return;

            StepTo(Frame(combo["sasukeSide"], -combo["standDistance"], 0f), forward);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (combo == null) return;

            Hold();

            if (Passed("cast")) Cast();
            if (Passed("fall")) Fall();
            if (Passed("impact")) Impact();
        }

        private void Cast()
        {
            Vector3 moonAt = KizunaCombos.MoonCore(combo, target);
            held = true;

            // The hold lasts from the cast to the fall plus 0.2 seconds, so it doesn't run out
            // before the fall. For example, cast 1.0 and fall 3.5 give 2.7 seconds. Fall ends it
            // anyway through Release, and it is started only on the server.
            if (NetworkServer.active) ChibakuField.Begin(characterBody, moonAt, combo["fieldRadius"], (combo["fall"] - combo["cast"]) + 0.2f);

            if (SasukeAssets.chibakuPrefab)
            {
                moon = UnityEngine.Object.Instantiate(SasukeAssets.chibakuPrefab, moonAt, Quaternion.identity);
                rock = moon.transform.Find("Rock");
                // The rock starts almost invisible so the moon doesn't flash at full size before
                // the first Update scales it.
                if (rock) rock.localScale = Vector3.one * 0.01f;
                Kizuna.Publish(gameObject, "Moon", moon.transform);
            }

            PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.4f, 0.08f);
            RinneganEye.Flare(gameObject, 1.4f);
            Spawn(SasukeAssets.chibakuPullEffect, moonAt, 15f);
            Util.PlaySound(SasukeSounds.chibakuCast, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.ChibakuTensei, 1f, true);
        }

        private void Fall()
        {
            Release();
            Util.PlaySound(SasukeSounds.chibakuCast, gameObject);
            Shake(target, 2f, combo["impact"] - combo["fall"], combo.radius * 4f);
        }

        // Lets the hold go once, whichever of the fall, the impact or the exit comes first.
        private void Release()
        {
            // The held flag lets the field be ended only once. Fall, Impact and OnExit each call
            // Release, in whatever order they happen to run.
            if (!held) return;
            held = false;

            if (NetworkServer.active) ChibakuField.End(characterBody);
        }

        private void Impact()
        {
            Release();
            if (moon) UnityEngine.Object.Destroy(moon);
            // Clearing the field stops Update from moving the destroyed moon and stops OnExit from
            // destroying it a second time.
            moon = null;

            FinalStrike(Vector3.down * 1200f, false);
            Spawn(SasukeAssets.chibakuCrushEffect, target + Vector3.up * 1.5f, combo.radius * 0.6f);
            Spawn(SasukeAssets.susanooImpactEffect, target, combo.radius * 0.5f);
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            Util.PlaySound(SasukeSounds.arrowBurst, gameObject);
            Shake(target, 6f, 0.6f, combo.radius * 4f);
        }

        // The moon follows its path, spinning and growing after the cast.
        public override void Update()
        {
            base.Update();

            if (combo == null || !moon) return;

            moon.transform.position = KizunaCombos.MoonAt(combo, target, age);
            moon.transform.Rotate(Vector3.up, turnSpeed * Time.deltaTime, Space.World);

            if (rock)
            {
                // SmoothStep clamps its last argument, so the rock starts at 5% of moonSize at the
                // cast and reaches full size 1.2 seconds later. The moon exists only after the
                // cast, so the time here is never below the cast.
                float grown = Mathf.SmoothStep(0.05f, 1f, (age - combo["cast"]) / growTime);
                rock.localScale = Vector3.one * combo["moonSize"] * grown;
            }
        }

        public override void OnExit()
        {
            Release();
            if (moon) UnityEngine.Object.Destroy(moon);
            base.OnExit();
        }
    }

    // Susano'o rises behind Sasuke and draws his bow; the arrow flies at the foe,
    // pierces at the point, and everything left bursts.
    public class IndraAshuraSasuke : RinneganKizunaPart
    {
        private const float riseTime = 0.55f;
        private const float riseFrom = 6f;
        private static readonly int intensityId = Shader.PropertyToID("_Intensity");
        // The arrow is drawn across a stretch of the clip.
        private const float drawLength = 57f / 45f;
        private const float pullLength = 0.3f;
        private const float flightHeight = 1.5f;
        private const float gatherInterval = 0.13f;

        private GameObject susanoo;
        private Animator susanooAnimator;
        private Transform bowHand;
        private Renderer[] renderers;
        private MaterialPropertyBlock block;
        private Vector3 susanooSpot;
        private float risenAt = -1f;

        // Susano'o's size, read on OnEnter.
        private float scale;
        private bool pulled;
        private bool faded;
        private float nextGather;

        public override void OnEnter()
        {
            base.OnEnter();

            if (combo == null) return;

            scale = combo["giantScale"];
            StepTo(Frame(combo["standSide"], -combo["standDistance"], 0f), forward);

            susanooSpot = Kizuna.Ground(Frame(combo["giantSide"], -combo["standDistance"] - combo["giantBack"], 0f), riseFrom, 12f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (combo == null) return;

            Hold();

            if (Passed("call")) Call();
            if (Passed("rise")) Rise();
            // The Pull plays through the last beats before the loose.
            if (!pulled && susanooAnimator && fixedAge >= combo["loose"] - pullLength)
            {
                pulled = true;
                susanooAnimator.speed = 1f;
                susanooAnimator.CrossFadeInFixedTime("Pull", 0.08f);
            }
            if (Passed("charge")) Charge();

            // Lightning gathering at the arrow's tip while it is drawn.
            if (bowHand && fixedAge >= combo["charge"] && fixedAge < combo["loose"] && fixedAge >= nextGather)
            {
                nextGather = fixedAge + gatherInterval;
                Vector3 tip = bowHand.position + bowHand.forward * 3f * scale;
                LightningBolt.Create(tip + Vector3.up * 26f + UnityEngine.Random.insideUnitSphere * 7f, tip, pullLength, 0.18f, true, true);
            }

            if (Passed("loose")) Loose();
            if (Passed("impact")) Pierce();

            // Lightning crackling around the point between the impact and the burst.
            if (fixedAge >= combo["impact"] && fixedAge < combo["burst"] && fixedAge >= nextGather)
            {
                // The crackle runs 20% faster than the gathering, one bolt every 0.104 seconds.
                nextGather = fixedAge + gatherInterval * 0.8f;
                Vector3 from = Heart + UnityEngine.Random.insideUnitSphere * 3.5f;
                Vector3 mark = Heart + UnityEngine.Random.onUnitSphere * 5f;
                LightningBolt.Create(from, mark, 0.35f, 0.16f, true, UnityEngine.Random.value < 0.4f);
            }

            if (Passed("burst")) Last();

            // The faded flag makes this run once, 0.35 seconds after the burst, with a 0.6 second
            // fade.
            if (!faded && fixedAge >= combo["burst"] + 0.35f) LetGo(0.6f);
        }

        // Sasuke's cast, the eye flare and the voice line.
        private void Call()
        {
            PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.6f, 0.08f);
            RinneganEye.Flare(gameObject, combo["loose"] - combo["call"]);
            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Susanoo, 1f, true);
        }

        private Vector3 Heart => target + Vector3.up * flightHeight;

        // He rises from under the ground behind Sasuke, turned at the foe and
        // tilted so his bow aims at it.
        private void Rise()
        {
            if (!SasukeAssets.indraSusanooPrefab) return;

            Vector3 forward = Kizuna.Level(target - susanooSpot, this.forward);

            // His bow hand's height is in his own prefab scale; the aim is the world's.
            Transform bowHand = SasukeAssets.indraSusanooPrefab.transform.Find("BowHand");
            // If there is no BowHand, the shoulder height falls back to 4.5 in prefab units,
            // scaled like the found one.
            float shoulders = (bowHand ? bowHand.localPosition.y : 4.5f) * scale;
            // The horizontal distance is floored at 6 so a foe almost underneath can't give a
            // steep tilt. The angle is clamped to -10..25 degrees, and a positive X rotation
            // pitches him down toward the foe. For example, 9 of shoulder height over level ground
            // and 20 away give atan2(7.5, 20), about 20.6 degrees.
            float horizontal = Mathf.Max(6f, Vector3.Distance(
                new Vector3(susanooSpot.x, 0f, susanooSpot.z), new Vector3(target.x, 0f, target.z)));
            float aim = Mathf.Clamp(
                Mathf.Atan2(shoulders + susanooSpot.y - target.y - flightHeight, horizontal) * Mathf.Rad2Deg, -10f, 25f);

            susanoo = UnityEngine.Object.Instantiate(
                SasukeAssets.indraSusanooPrefab,
                susanooSpot - Vector3.up * riseFrom * scale,
                Quaternion.LookRotation(forward) * Quaternion.Euler(aim, 0f, 0f));
            susanoo.transform.localScale = Vector3.one * scale;

            susanooAnimator = susanoo.GetComponentInChildren<Animator>();
            this.bowHand = susanoo.transform.Find("BowHand");
            renderers = susanoo.GetComponentsInChildren<Renderer>(true);
            block = new MaterialPropertyBlock();

            if (susanooAnimator)
            {
                // The draw is stretched over the time from the rise to the charge.
                float hold = Mathf.Max(pullLength, combo["charge"] - combo["rise"]);
                // The draw is stretched to end exactly at the charge. For example, rise 1.0 and
                // charge 2.0 give a speed of 57/45, about 1.27. The hold is at least pullLength,
                // so the speed stays under about 4.2 and never divides by zero when the charge
                // comes at or before the rise.
                susanooAnimator.speed = drawLength / hold;
                susanooAnimator.Play("Draw", 0, 0f);
            }

            risenAt = age;
            // Fade(0) is set at once, so he doesn't show at full intensity for the frame before
            // Update starts fading him in.
            Fade(0f);
            Shake(susanooSpot, 2f, 0.85f, 60f);
        }

        // He climbs out of the ground, easing to a stop, and fades in.
        public override void Update()
        {
            base.Update();

            if (!susanoo || risenAt < 0f) return;

            float risen = Mathf.Clamp01((age - risenAt) / riseTime);
            // The remaining depth shrinks with the square of the time left, which eases him to a
            // stop. Halfway through the rise, a quarter of the depth is still below ground.
            susanoo.transform.position = susanooSpot - Vector3.up * riseFrom * scale * (1f - risen) * (1f - risen);

            // Fading continues 0.1 seconds past the rise so the full intensity of 1 is surely
            // applied even if no frame lands exactly at the end.
            if (age - risenAt <= riseTime + 0.1f) Fade(risen);
        }

        // The string is drawn: lightning is brought in onto the bow, with a burst
        // at the arrow's tip.
        private void Charge()
        {
            if (!bowHand) return;

            Vector3 hand = bowHand.position;
            Vector3 mark = hand + bowHand.forward * 6f * scale;

            LightningBolt.Create(hand, mark, 0.6f, 0.4f, true, true);
            LightningBolt.Create(hand, mark, pullLength, 0.5f, true, false);
            Spawn(SasukeAssets.arrowBurstEffect, hand + bowHand.forward * 3f * scale, 2.2f);
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
        }

        // The loose: his loose clip and his arrow sent out at the foe,
        // and Sasuke's own release played with it.
        private void Loose()
        {
            Vector3 from = bowHand ? bowHand.position : characterBody.corePosition + Vector3.up * riseFrom;
            // The flight is floored at 0.08 seconds, so the arrow still has a span to fly when the
            // impact is at or before the loose.
            float flight = Mathf.Max(0.08f, combo["impact"] - combo["loose"]);

            if (susanooAnimator)
            {
                susanooAnimator.speed = 1f;
                susanooAnimator.CrossFadeInFixedTime("Loose", 0.03f);
            }

            if (SasukeAssets.indraArrowPrefab)
            {
                GameObject model = UnityEngine.Object.Instantiate(
                    SasukeAssets.indraArrowPrefab, from, Util.QuaternionSafeLookRotation(Heart - from));
                model.transform.localScale *= scale;
                ArrowShot.Loose(model.transform, Heart, flight);
            }

            // Lightning trailing the arrow from the bow to the point.
            LightningBolt.Create(from, Heart, 0.9f, flight + pullLength, true, true);
            LightningBolt.Create(from, Heart, 0.4f, flight + 0.4f, true, false);
            PlayCrossfade("Gesture, Override", "IndraRelease", "ThrowBomb.playbackRate", 0.8f, 0.05f);
            Util.PlaySound(SasukeSounds.arrowLoose, gameObject);
            Shake(from, 3f, pullLength, 70f);
        }

        // The arrow passes through: a burst at the point, a ring of strokes out
        // from it, a shake, and the strike at the point.
        private void Pierce()
        {
            float radius = combo["shurikenRadius"];

            Spawn(SasukeAssets.arrowBurstEffect, Heart, radius * 0.7f);

            for (int i = 0; i < 4; i++)
            {
                // The four strokes go out at 45, 135, 225 and 315 degrees around the forward
                // direction.
                Quaternion turn = Quaternion.Euler(0f, 90f * i + 45f, 0f);
                LightningBolt.Create(Heart, Heart + turn * forward * radius * 0.8f,
                    0.5f, pullLength, true, i % 2 == 0);
            }

            Shake(target, 3.5f, pullLength, combo.radius * 4f);
            Strike(Heart, radius, combo["arrowDamage"], 800f, 1f, true, false);
        }

        // The burst: the final strike, a blast at the point, and bolts coming down
        // around it.
        private void Last()
        {
            FinalStrike(Vector3.down * 1200f, false);

            Spawn(SasukeAssets.arrowBurstEffect, Heart, combo.radius * 0.85f);

            // Bolts striking the ground in a ring around the point.
            for (int i = 0; i < 6; i++)
            {
                // Six bolts land at 60 degree steps, starting 15 degrees off forward, at 60% of
                // the combo radius.
                Vector3 spot = target + Quaternion.Euler(0f, 60f * i + 15f, 0f) * forward * (combo.radius * 0.6f);
                Vector3 ground = Kizuna.Ground(spot, riseFrom / 2f, 8f);
                LightningBolt.Create(ground + Vector3.up * 40f + UnityEngine.Random.insideUnitSphere * 5f, ground, 0.6f, 0.45f, true, i % 2 == 0);
            }

            Util.PlaySound(SasukeSounds.arrowBurst, gameObject);
            PlayCrossfade("Gesture, Override", "BufferEmpty", pullLength);
        }

        private void Fade(float intensity)
        {
            if (renderers == null) return;

            block.SetFloat(intensityId, intensity);

            foreach (Renderer renderer in renderers)
            {
                // Particle and line renderers are skipped so the intensity block is applied only
                // to his body's renderers.
                if (renderer && !(renderer is ParticleSystemRenderer) && !(renderer is LineRenderer)) renderer.SetPropertyBlock(block);
            }
        }

        private void LetGo(float seconds)
        {
            faded = true;
            if (susanoo) SceneryFade.Begin(susanoo, seconds);
            // Once SceneryFade is given the object, this class drops its references, so Update,
            // Fade and the lightning code stop touching it. A later LetGo from OnExit then finds
            // nothing left to fade.
            susanoo = null;
            susanooAnimator = null;
            bowHand = null;
        }

        public override void OnExit()
        {
            LetGo(pullLength);
            base.OnExit();
        }
    }

    // Susano'o shows around Sasuke, two slashes cut the foe, stakes rise around
    // and under it, and a final burst finishes it.
    public class KagutsuchiBladeSasuke : RinneganKizunaPart
    {
        private const float stakeHeight = 5f;

        private GameObject bladeMark;
        private readonly bool[] cut = new bool[2];
        private float reach;

        public override void OnEnter()
        {
            base.OnEnter();

            if (combo == null) return;

            // How far the slash effect reaches.
            reach = combo["standDistance"] + combo["cutRadius"] * 0.5f;

            Vector3 stand = StepTo(Frame(combo["sasukeSide"], -combo["standDistance"], 0f), forward);

            // A marker for the blade, above Sasuke and a little out to his right.
            bladeMark = new GameObject("KizunaSusanooBlade");
            bladeMark.transform.SetPositionAndRotation(
                stand + Vector3.up * 3.4f + right * 1.6f + forward * 1.5f,
                Quaternion.LookRotation(forward));
            Kizuna.Publish(gameObject, "SusanooBlade", bladeMark.transform);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (combo == null) return;

            Hold();

            // Susano'o shows around him until after the stakes.
            if (Passed("ribs"))
            {
                // The veil is kept up until 0.3 seconds after the stakes.
                SusanooVeil.Show(gameObject, combo["stakes"] - combo["ribs"] + 0.3f, true);
                RinneganEye.Flare(gameObject, 1f);
                Util.PlaySound(SasukeSounds.susanooRise, gameObject);
                StormVoice.Say(gameObject, SasukeVoiceLines.Susanoo, 1f, true);
            }

            if (Passed("slash1")) Swing(0);
            if (Passed("slash2")) Swing(1);

            for (int i = 0; i < 2; i++)
            {
                // Each cut lands cutDelay after its swing and runs once, guarded by its flag in
                // cut.
                if (!cut[i] && fixedAge >= combo[i == 0 ? "slash1" : "slash2"] + combo["cutDelay"]) Cut(i);
            }

            if (Passed("stakes")) Stakes();
            if (Passed("burst")) Last();
        }

        private void Swing(int i)
        {
            PlayCrossfade("FullBody, Override", "SusanooSlash", "Roll.playbackRate", 0.8f, 0.05f);

            Spawn(SasukeAssets.susanooSweepEffect, characterBody.corePosition + Vector3.up * 0.6f,
                Quaternion.LookRotation(forward) * Quaternion.Euler(0f, 0f, i == 0 ? -24f : 204f), reach);
            Util.PlaySound(SasukeSounds.susanooSwing, gameObject);
        }

        private void Cut(int i)
        {
            cut[i] = true;
            Spawn(SasukeAssets.susanooImpactEffect, target + Vector3.up, combo["cutRadius"] * 0.45f);
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            Shake(target, 3f, 0.25f, combo.radius * 4f);

            // Effects, sound and shake run wherever this state runs, but the damage blast is fired
            // only by the authority.
            if (!isAuthority) return;

            BlastAttack attack = FinalBlast(DamageTypeCombo.GenericSpecial);
            attack.radius = combo["cutRadius"];
            attack.baseDamage = damageStat * combo["cutDamage"];
            attack.baseForce = 400f;
            // The two cuts throw the foe to opposite sides, left for the first and right for the
            // second, with some lift.
            attack.bonusForce = right * (i == 0 ? -900f : 900f) + Vector3.up * 300f;
            SasukeDamage.MarkArm(attack);
            attack.Fire();
        }

        // The stakes rising in a ring around the foe and under it.
        private void Stakes()
        {
            int count = Mathf.Max(1, Mathf.RoundToInt(combo["stakeCount"]));

            // The loop makes count + 1 stakes. For example, a stakeCount of 6 gives six stakes
            // around the foe at 60 degree steps and a seventh, taller one under it. Because count
            // is at least 1, the angle step never divides by zero.
            for (int i = 0; i <= count; i++)
            {
                // The last one is under the foe.
                Vector3 at = i == count
                    ? target
                    : Kizuna.Ground(target + Quaternion.Euler(0f, (360f / count) * i, 0f) * forward * combo["stakeRing"], 3f, 6f);

                Spawn(SasukeAssets.entonStakesEffect, at, Quaternion.Euler(0f, 47f * i, 0f), i == count ? 7f : stakeHeight);
            }

            Strike(target + Vector3.up, combo["cutRadius"], combo["stakeDamage"], 0f, 1f, true, true);
        }

        private void Last()
        {
            FinalStrike(Vector3.up * 1200f, true);
            Spawn(SasukeAssets.entonBurstEffect, target + Vector3.up * 1.5f, combo.radius * 0.55f);
            Shake(target, 5f, 0.6f, combo.radius * 4f);
        }

        public override void OnExit()
        {
            if (bladeMark) UnityEngine.Object.Destroy(bladeMark);
            base.OnExit();
        }
    }

    // Sasuke thrusts at the foe from several spots, leaving a black chidori at each;
    // after he turns away, each one goes off in turn, and a final burst finishes it.
    public class OutOfTimeSasuke : RinneganKizunaPart
    {
        private const float thrustClip = 0.4f;

        private int rounds;
        private int struck;
        private int landed;
        private bool lit;

        private GameObject[] left;
        private Vector3[] marks;

        public override void OnEnter()
        {
            base.OnEnter();

            if (combo == null) return;

            // rounds is at least 1, and it sizes both arrays, so every index used by the thrusts
            // and echoes stays in range.
            rounds = Mathf.Max(1, Mathf.RoundToInt(combo["rounds"]));
            left = new GameObject[rounds];
            marks = new Vector3[rounds];

            StepTo(Frame(-combo["standSide"], -combo["standDistance"], 0f), forward);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (combo == null) return;

            Hold();

            // The chidori is lit just before the first thrust.
            if (!lit && fixedAge >= combo["flash"] - 0.35f)
            {
                lit = true;
                LightChidori(false);
                StormVoice.Say(gameObject, SasukeVoiceLines.Chidori, 1f, true);
            }

            // A while loop catches up on every thrust that has come due, even if one frame passes
            // several of them. For example, flash 1.0 and an interval of 0.2 with three rounds
            // give thrusts at 1.0, 1.2 and 1.4.
            while (struck < rounds && fixedAge >= combo["flash"] + struck * combo["flashInterval"])
            {
                Thrust(struck++);
            }

            if (Passed("away")) Away();

            // Echoes are spaced at twice echoInterval. For example, echoes 3.0 and an interval of
            // 0.25 give echoes at 3.0, 3.5 and 4.0.
            while (landed < rounds && fixedAge >= combo["echoes"] + landed * 2 * combo["echoInterval"])
            {
                Echo(landed++);
            }

            if (Passed("burst")) Last();
        }

        private void Thrust(int r)
        {
            Vector3 spot = KizunaCombos.OutOfTimeSpot(combo, target, forward, r, false);
            Vector3 stand = StepTo(spot, target - spot);

            PlayCrossfade("FullBody, Override", "ChidoriEnd", "Roll.playbackRate", thrustClip, 0.02f);

            // The black chidori is left between him and the foe.
            marks[r] = Vector3.Lerp(stand, target, 0.6f) + Vector3.up * 1.2f;

            if (SasukeAssets.blackChidoriPrefab)
            {
                left[r] = UnityEngine.Object.Instantiate(SasukeAssets.blackChidoriPrefab, marks[r], Quaternion.identity);
                left[r].transform.localScale *= 1.6f;
            }

            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
        }

        // Turning away lets the roll read as leaving.
        private void Away()
        {
            ClearChidori();
            StepTo(Frame(-combo["standSide"], -combo["standDistance"], 0f), -forward);
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.1f);
        }

        private void Echo(int r)
        {
            if (left[r]) UnityEngine.Object.Destroy(left[r]);
            left[r] = null;

            Vector3 at = marks[r];
            Spawn(SasukeAssets.blackChidoriBurstEffect, at, combo["echoRadius"] * 0.55f);
            LightningBolt.Create(at, target + Vector3.up, 0.35f, 0.3f, true, true);
            Shake(target, 2f, 0.15f, combo.radius * 3f);
            Strike(at, combo["echoRadius"], combo["echoDamage"], 300f, 1f, true, false);
        }

        private void Last()
        {
            FinalStrike(Vector3.up * 1000f, false);
            Spawn(SasukeAssets.blackChidoriBurstEffect, target + Vector3.up, combo.radius * 0.55f);
            RinneganKizunaPart.Fold(target + Vector3.up * 1.5f, 3f);
            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
        }

        public override void OnExit()
        {
            // left stays null when OnEnter returned early for a missing combo.
            if (left != null)
            {
                foreach (GameObject circle in left)
                {
                    if (circle) UnityEngine.Object.Destroy(circle);
                }
            }

            base.OnExit();
        }
    }

    // The Rinnegan gift: for each ally in range, the enemy that ally is aiming at
    // is held for a few seconds and takes extra damage from that ally meanwhile.
    public static class RinneganGift
    {
        public const float range = 60f;

        // The crosshair search for the enemy an ally is aiming at.
        public const float aimRange = 60f;
        public const float aimAngle = 12f;

        // Around the ally, for when nobody is under the crosshair.
        public const float nearRange = 25f;
        public const float hold = 3f;
        public const float bonus = 0.3f;
        public const float lift = 2.5f;

        // Hidden buff on a held enemy; such bodies get the gravity ball's look.
        public static BuffDef lockedBuff;

        public static void Init()
        {
            lockedBuff = Content.CreateAndAddBuff("SasukeRinneganGiftBall", null, new Color(0.65f, 0.4f, 1f), false, true);
            lockedBuff.isHidden = true;
            RoR2Application.onUpdate += Looks;

            On.RoR2.HealthComponent.TakeDamageProcess += (orig, self, damageInfo) =>
            {
                // The bonus applies only on the server and only to hits from the ally the enemy is
                // held for. For example, a 100 damage hit becomes 130.
                if (NetworkServer.active && self && self.body && damageInfo != null && damageInfo.attacker
                    && heldFor.TryGetValue(self.body, out CharacterBody by)
                    && by && damageInfo.attacker == by.gameObject)
                {
                    damageInfo.damage *= 1f + bonus;
                }

                orig(self, damageInfo);
            };

            // A new stage starts with nobody held.
            Stage.onServerStageBegin += stage => heldFor.Clear();
        }

        // Holds, for each ally in range of Sasuke, the enemy that ally is after.
        public static void Lock(CharacterBody sasuke, Vector3 core)
        {
            // Holds are made only on the server, which is also where the bonus is applied.
            if (!NetworkServer.active || !KizunaGifts.IsPerson(sasuke)) return;

            foreach (CharacterBody hero in KizunaGifts.Receivers(sasuke, range))
            {
                CharacterBody enemy = TargetOf(hero, core);
                if (!enemy) continue;

                GameObject ball = new GameObject("RinneganGiftBall");
                GravityLock pull = ball.AddComponent<GravityLock>();
                pull.enemy = enemy;
                pull.ally = hero;
                pull.until = Time.fixedTime + hold;
                // Free refuses enemies that are already in heldFor, so each enemy is held for one
                // ally at a time.
                heldFor[enemy] = hero;

                KizunaGifts.Give(sasuke, hero, hold);

                Kizuna.Thread(sasuke, enemy);

                Log.Info("[RinneganGift] " + enemy.name + " held for " + hero.name);
            }
        }

        // The enemy under the ally's crosshair; else the first free enemy near the ally; else none.
        private static CharacterBody TargetOf(CharacterBody ally, Vector3 core)
        {
            // An ally without a team component is treated as on the player team.
            TeamIndex team = ally.teamComponent ? ally.teamComponent.teamIndex : TeamIndex.Player;
            CharacterBody aimed = ally.inputBank
                ? Targets.UnderCrosshair(ally.gameObject, team, ally.inputBank.GetAimRay(), aimRange, aimAngle)
                : null;
            if (Free(aimed, core)) return aimed;

            foreach (CharacterBody enemy in KizunaKit.Enemies(ally, ally.corePosition, nearRange))
            {
                if (Free(enemy, core)) return enemy;
            }

            return null;
        }

        // Alive, not held already, clear of the cast's core, and not in a Chibaku field.
        private static bool Free(CharacterBody enemy, Vector3 core)
        {
            if (!KizunaKit.Alive(enemy) || heldFor.ContainsKey(enemy)
                || (enemy.corePosition - core).sqrMagnitude <= 24f * 24f) return false;

            return !ChibakuField.Holds(enemy);
        }

        internal static void Release(CharacterBody enemy)
        {
            // Removing the entry ends the damage bonus for that enemy.
            if (enemy) heldFor.Remove(enemy);
        }

        // Each held enemy, and the ally it is held for.
        private static readonly Dictionary<CharacterBody, CharacterBody> heldFor = new Dictionary<CharacterBody, CharacterBody>();

        private static void Looks()
        {
            // Looks runs every frame and waits until the buff has a registered index and the ball
            // prefab is loaded.
            if (!lockedBuff || lockedBuff.buffIndex == BuffIndex.None || !SasukeAssets.chibakuPrefab) return;

            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                // The component check keeps a body from getting a second look component.
                if (body && body.HasBuff(lockedBuff) && !body.GetComponent<GravityBallLook>())
                    body.gameObject.AddComponent<GravityBallLook>();
            }
        }
    }
}
