/*
 * Times a three-beat attack from fixedAge, using one-shot flags so each beat fires once. On entry
 * the server drops rocks around the foes, and at rocksTime the Indra Susanoo rises.
 * indraSwapBefore seconds before the loose at 5.6, the server marks the first rock that blocks the
 * bow's line to a foe. After indraSwapWarning it swaps that rock with the farthest other rock. At
 * 5.6 the arrow strikes every body in a wide circle that is exposed to the bow, and at End the
 * authority moves to a 1.5-second rest. The marked field carries the chosen rock from MarkRock to
 * SwapRock, and both run only on the server.
 */
using System.Collections.Generic;
using EntityStates;
using KizunaMod;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    /// <summary>Rocks, a swap, then Indra's Arrow: three boulders fall around the foes, the boulder
    /// that shields a foe from the bow is swapped away, and then the arrow strikes everyone left
    /// in the open.</summary>
    public class RgBossIndra : RgBossState
    {
        /// <summary>
        /// One timing shared by the cast animation, the fall warnings and flights, the delayed rock
        /// spawns and the Susanoo rise.
        /// </summary>
        private const float rocksTime = 1.6f;

        private bool rose;
        private bool warned;
        private bool swapped;
        private bool loosed;
        private RgRock marked;

        /// <summary>
        /// Also used as the eye flare length. It must stay above the 5.6-second loose, or the state
        /// ends before the arrow fires.
        /// </summary>
        private float End { get { return 7.2f; } }

        public override void OnEnter()
        {
            base.OnEnter();
            Say(SasukeVoiceLines.ChibakuTensei, 1f, true);
            PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", rocksTime, 0.08f);
            RinneganEye.Flare(gameObject, End);
            Util.PlaySound(SasukeSounds.chibakuCast, gameObject);
            if (NetworkServer.active) RocksNow();
        }

        private void RocksNow()
        {
            List<CharacterBody> foes = RgStrike.Foes(Team);
            KizunaArena arena = KizunaArena.current;
            Vector3 heart = arena != null ? arena.center : characterBody.footPosition;
            for (int i = 0; i < RinneganBossValues.indraRocks; i++)
            {
                // Aims cycle through the foes: with two foes and three rocks, the rocks go to foe
                // 0, foe 1, then foe 0 again. With no foes, the rocks fall around the arena centre
                // or the rival's feet.
                CharacterBody aim = foes.Count > 0 ? foes[i % foes.Count] : null;
                // The rocks spread 120 degrees apart around the rival's forward, each jittered by
                // up to 25 degrees.
                Vector3 way = Quaternion.AngleAxis(
                    120f * i + Random.Range(-25f, 25f), Vector3.up) * Forward;
                // Each rock lands 6 units off its aimed foe, or 10 units from the centre when
                // there is no aim.
                Vector3 reach = aim ? aim.footPosition + way * 6f : heart + way * 10f;
                // Pulls far points back inside the arena. With a radius of 40 and a point 45 units
                // out on the flat, the point moves to 37 units along the same direction.
                if (arena != null && RgStrike.Flat(reach - arena.center).magnitude > arena.radius - 3f)
                    reach = arena.center + RgStrike.Flat(reach - arena.center).normalized * (arena.radius - 3f);
                Vector3 ground = RgStrike.Ground(reach, 6f, 20f);
                RgVfx.Warn(RgVfx.Shape.Circle, ground, Vector3.forward, 4f,
                    rocksTime, RgVfx.violet);
                RgVfx.Fly(RgVfx.Look.Rock, ground + Vector3.up * 40f, ground + Vector3.up * 2f,
                    rocksTime, 7f, 0f);
                // The rock itself appears only after rocksTime, when the falling visual reaches
                // the ground.
                RgStrike.After(rocksTime, () =>
                {
                    RgRock.Spawn(false, ground, RinneganBossValues.rockLife, RinneganBossValues.rocksMost);
                    if (SasukeAssets.chibakuCrushEffect) EffectManager.SpawnEffect(
                        SasukeAssets.chibakuCrushEffect, new EffectData { origin = ground, scale = 4f }, true);
                });
            }
        }

        private Vector3 Bow
        {
            get
            {
                IndraSusanoo god = IndraSusanoo.Of(gameObject);
                // Without an Indra Susanoo, the arrow starts 10 units above the rival's core.
                return god ? god.ArrowFrom : characterBody.corePosition + Vector3.up * 10f;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            CharacterBody victim = TargetBody;
            // Tracking stops once the arrow is loosed.
            if (victim && !loosed) Turn(victim.footPosition, 50f * Time.fixedDeltaTime);

            if (!rose && fixedAge >= rocksTime)
            {
                rose = true;
                IndraSusanoo.Begin(gameObject, RinneganBossValues.indraDraw, false, RinneganBossValues.indraSize);
                Util.PlaySound(SasukeSounds.susanooRise, gameObject);
                Say(SasukeVoiceLines.Susanoo, 1f, true);
                RgStrike.Shake(characterBody.footPosition, 2f, 0.5f, 80f);
            }
            float looseAt = 5.6f;
            if (rose && !warned && fixedAge >= looseAt - RinneganBossValues.indraSwapBefore)
            {
                warned = true;
                // warned is set on every peer so the beat fires once everywhere, but only the
                // server chooses a rock.
                if (NetworkServer.active) MarkRock();
            }
            // The swap follows the mark by indraSwapWarning. For example, with indraSwapBefore at
            // 1.5 and indraSwapWarning at 0.8, the mark falls at 4.1 seconds and the swap at 4.9.
            if (warned && !swapped && fixedAge >= looseAt - RinneganBossValues.indraSwapBefore + RinneganBossValues.indraSwapWarning)
            {
                swapped = true;
                if (NetworkServer.active) SwapRock();
            }
            if (rose && !loosed && fixedAge >= looseAt) { loosed = true; Loose(); }
            if (isAuthority && fixedAge >= End)
                outer.SetNextState(new RgBossRest { duration = 1.5f });
        }

        private void MarkRock()
        {
            Vector3 bow = Bow;
            foreach (RgRock rock in RgRock.All)
            {
                // Destroyed rocks and rocks with isle set are never marked.
                if (!rock || rock.isle) continue;
                foreach (CharacterBody foe in RgStrike.Foes(Team))
                {
                    // A rock is marked only if it is the first world collider on the line from the
                    // bow to a foe's core. The first such rock in RgRock.All order wins, and both
                    // loops stop there.
                    if (Physics.Linecast(bow, foe.corePosition, out RaycastHit seen, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                        && seen.collider && seen.collider.GetComponentInParent<RgRock>() == rock)
                    { marked = rock; break; }
                }
                if (marked) break;
            }
            // If no rock blocks any foe, nothing is marked, and SwapRock later does nothing.
            if (!marked) return;
            RgVfx.Warn(RgVfx.Shape.Circle, marked.transform.position, Vector3.forward, 5f, RinneganBossValues.indraSwapWarning, RgVfx.violet);
            if (SasukeAssets.swapEffect) EffectManager.SpawnEffect(SasukeAssets.swapEffect,
                new EffectData { origin = marked.transform.position + Vector3.up * 3f, scale = 4f }, true);
        }

        private void SwapRock()
        {
            if (!marked) return;
            Vector3 from = marked.transform.position;
            RgRock brought = null;
            float far = 0f;
            // Picks the remaining non-isle rock farthest from the marked one. It compares squared
            // distances, which give the same order without a square root.
            foreach (RgRock rock in RgRock.All)
            {
                if (!rock || rock == marked || rock.isle) continue;
                float gap = (rock.transform.position - from).sqrMagnitude;
                if (gap > far) { far = gap; brought = rock; }
            }
            KizunaArena arena = KizunaArena.current;
            // With no other rock, the destination mirrors the marked rock through the arena centre
            // at 0.6 of the radius. With the centre at the origin, the rock at (10,0,0) and a
            // radius of 40, that is (-24,0,0). Without an arena, the destination is 15 units
            // ahead.
            Vector3 there = brought ? brought.transform.position
                : (arena != null ? arena.center - RgStrike.Flat(from - arena.center).normalized * (arena.radius * 0.6f)
                    : from + Forward * 15f);
            if (SasukeAssets.swapEffect)
            {
                EffectManager.SpawnEffect(SasukeAssets.swapEffect, new EffectData { origin = from + Vector3.up * 3f, scale = 5f }, true);
                EffectManager.SpawnEffect(SasukeAssets.swapEffect, new EffectData { origin = there + Vector3.up * 3f, scale = 5f }, true);
            }
            // The two rocks are ended and respawned in each other's places. When there is no
            // partner rock, only one rock reappears, at there.
            marked.End();
            if (brought) brought.End();
            RgRock.Spawn(false, RgStrike.Ground(there, 6f, 20f), RinneganBossValues.rockLife, 5);
            if (brought) RgRock.Spawn(false, RgStrike.Ground(from, 6f, 20f), RinneganBossValues.rockLife, 5);
            marked = null;
        }

        private void Loose()
        {
            IndraSusanoo god = IndraSusanoo.Of(gameObject);
            Vector3 from = Bow;
            KizunaArena arena = KizunaArena.current;
            Vector3 heart = arena != null ? arena.center : characterBody.footPosition + Forward * 15f;
            // The arrow's visual end point is 40 units past the centre along the rival's forward.
            Vector3 far = heart + Forward * 40f;
            if (god) god.Loose();
            LightningBolt.Create(from, far, 1.2f, 0.6f, true, true);
            LightningBolt.Create(from, far, 0.5f, 0.7f, true, false);
            PlayCrossfade("Gesture, Override", "IndraRelease", "ThrowBomb.playbackRate", 0.8f, 0.05f);
            Util.PlaySound(SasukeSounds.arrowLoose, gameObject);
            Util.PlaySound(SasukeSounds.arrowBurst, gameObject);
            RgStrike.Shake(heart, 4f, 0.5f, 120f);
            // The bolts, animation, sounds and shake above run on every peer, while the damage
            // below runs only on the server.
            if (!NetworkServer.active) return;
            RgVfx.Fly(RgVfx.Look.Arrow, from, far, 0.3f, 2.5f, 0f);
            // The circle reaches 6 units past the arena edge, or 60 units when there is no arena.
            float reach = arena != null ? arena.radius + 6f : 60f;
            HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
            // Only bodies that pass both the circle test and RgStrike.Exposed from the bow are
            // hit. Their health components are collected in struck, so the burst effect below
            // marks each one.
            RgStrike.Hit(characterBody, body => RgStrike.InCircle(heart, reach, body, 25f, 10f)
                && RgStrike.Exposed(from, body), RinneganBossValues.indraDamage,
                RgStrike.Away(from, 2000f, 800f),
                DamageTypeCombo.GenericSpecial, 1f, struck, null);
            foreach (HealthComponent hit in struck)
            {
                if (hit && hit.body && SasukeAssets.arrowBurstEffect)
                    EffectManager.SpawnEffect(SasukeAssets.arrowBurstEffect,
                        new EffectData { origin = hit.body.corePosition, scale = 3f }, true);
            }
            Log.Info($"the Rinnegan rival's Indra arrow: {struck.Count} struck in the open");
        }

        public override void OnExit()
        {
            // Ends the Susanoo however the state ends, whether it runs out or is interrupted.
            IndraSusanoo.End(gameObject, 0.8f);
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }
    }
}
