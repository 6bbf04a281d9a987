/*
 * Runs the Takemikazuchi arrow attack: the boss draws a scaled arrow held ahead of his chest,
 * tracks his target until the aim locks one second before the draw ends, then looses a 90 m strip
 * that damages and burns what it hits. OnEnter spawns and sizes the arrow, and the server shows a
 * first warning along his aim. Update keeps the arrow at the chest each frame, while FixedUpdate
 * steers, locks start and direction, and calls Loose once at takeDraw. Loose reads only the locked
 * start and way, so the blow lands on the last warned strip whatever way he faces by then.
 */
using EntityStates;
using KizunaMod;
using R2API;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss {
    public class RgSusTake : RgSusState {
        /// <summary>
        /// lockBefore splits the draw: with takeDraw 4 the first warning lasts 3 s and the locked
        /// one 1 s.
        /// </summary>
        private const float lockBefore = 1f;
        private bool locked;
        private bool loosed;
        private Vector3 start;
        private Vector3 way;
        private GameObject arrow;
        private Vector3 arrowMiddle;
        private float arrowScale = 5.5f;
        /// <summary>
        /// Static, so the size log below is written once for every instance in the run, not once
        /// per cast.
        /// </summary>
        private static bool measured;

        public override void OnEnter() {
            base.OnEnter();
            Play("SusCast", 4.6f, 0.1f, "BufferEmpty");
            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
            Say(SasukeVoiceLines.ChidoriSpear, 1f, true);
            RinneganEye.Flare(gameObject, 4f);
            if (SasukeAssets.indraArrowPrefab) {
                arrow = Object.Instantiate(SasukeAssets.indraArrowPrefab, Vector3.zero, Quaternion.identity);
                // the arrow is scaled so its mesh is twenty metres long
                Bounds? mesh = MeshBounds(arrow);
                if (mesh.HasValue && mesh.Value.size.z > 0.01f) {
                    // Example: a mesh 4 m deep gives 20 / 4 = 5; with no mesh renderer, or a depth
                    // under 0.01, the default 5.5 stays.
                    arrowScale = RinneganBossValues.takeArrowLength / mesh.Value.size.z;
                }
                arrow.transform.localScale *= arrowScale;
                // The arrow was spawned at the origin unrotated, so the bounds centre is its
                // offset from the pivot; scaled, it lets PlaceArrow centre the mesh.
                arrowMiddle = mesh.HasValue ? mesh.Value.center * arrowScale : Vector3.zero;
                PlaceArrow();
                if (!measured) {
                    measured = true;
                    Log.Info(string.Format("the Rinnegan rival's Takemikazuchi: the arrow {0} m at its own size, drawn ×{1:0.0}",
                        mesh.HasValue ? mesh.Value.size : Vector3.zero, arrowScale));
                }
            }
            CharacterBody lay = TargetBody;
            if (lay) {
                Turn(lay.footPosition, 40f);
            }
            if (NetworkServer.active) {
                // Shown along his aim until it locks; the locked strip is warned of then.
                RgVfx.Warn(RgVfx.Shape.Strip, characterBody.footPosition, Forward, RinneganBossValues.takeLength, RinneganBossValues.takeDraw - lockBefore, RgVfx.red, 8f, null, 0f);
            }
        }

        // the mesh's world bounds, read from the renderers
        private static Bounds? MeshBounds(GameObject thing) {
            Bounds? all = null;
            // Inactive children count too; only mesh and skinned mesh renderers are merged, and
            // with none the result stays null.
            foreach (Renderer renderer in thing.GetComponentsInChildren<Renderer>(true)) {
                if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer) {
                    if (all.HasValue) {
                        // Bounds is a struct inside a nullable, so it is copied, grown and stored
                        // back.
                        Bounds grown = all.Value;
                        grown.Encapsulate(renderer.bounds);
                        all = grown;
                    }
                    else {
                        all = renderer.bounds;
                    }
                }
            }
            return all;
        }

        private void PlaceArrow() {
            // There is no arrow when the prefab is unset or after Loose has destroyed it.
            if (!arrow) {
                return;
            }
            Quaternion pointing = Quaternion.LookRotation(Forward);
            // Puts the mesh centre 10 m ahead of the chest along his facing, half the 20 m arrow,
            // so its rear end reaches back to the chest.
            arrow.transform.SetPositionAndRotation(Chest + Forward * 10f - (pointing * arrowMiddle), pointing);
        }

        public override void Update() {
            base.Update();
            PlaceArrow();
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            Hold();
            CharacterBody lay = TargetBody;
            if (!locked) {
                if (lay) {
                    // Steering happens only before the lock; afterwards start and way stay fixed.
                    Turn(lay.footPosition, 15f * Time.fixedDeltaTime);
                }
                if (fixedAge >= RinneganBossValues.takeDraw - lockBefore) {
                    locked = true;
                    // start and way are captured once, so the locked warning and Loose use the
                    // same line.
                    start = characterBody.footPosition;
                    way = Forward;
                    if (NetworkServer.active) RgVfx.Warn(RgVfx.Shape.Strip, start, way, RinneganBossValues.takeLength, lockBefore, RgVfx.red, 8f, null, 0f);
                }
            }
            if (!loosed && fixedAge >= RinneganBossValues.takeDraw) {
                loosed = true;
                Loose();
            }
            // 0.8 s after the loose the state hands on to KneelAfter.
            if (fixedAge >= 4.8f) {
                KneelAfter();
            }
        }

        private void Loose() {
            if (arrow) {
                Object.Destroy(arrow);
            }
            arrow = null;
            // end is where the strip stops; the bolts and the flying arrow aim 2 m above it.
            Vector3 end = start + way * RinneganBossValues.takeLength;
            Vector3 drawn = Chest;
            LightningBolt.Create(drawn, end + Vector3.up * 2f, 1.4f, 0.6f, true, true);
            LightningBolt.Create(drawn, end + Vector3.up * 2f, 0.6f, 0.7f, true, false);
            if (NetworkServer.active) {
                // The flying arrow starts half an arrow length (10 m) ahead of the chest and keeps
                // the drawn arrow's scale.
                RgVfx.Fly(RgVfx.Look.Arrow, drawn + way * RinneganBossValues.takeArrowLength * 0.5f, end + Vector3.up * 2f,
                    0.3f, arrowScale, 0f);
            }
            for (int i = 1; i <= 8; i++) {
                // Example with takeLength 90: bursts fall at 11.25, 22.5 … 90 m, each snapped to
                // the ground by RgStrike.Ground and raised 1 m.
                Fx(SasukeAssets.arrowBurstEffect, RgStrike.Ground(start + way * RinneganBossValues.takeLength * i / 8f, 8f, 20f) + Vector3.up, 6f, false);
            }
            Util.PlaySound(SasukeSounds.arrowLoose, gameObject);
            Util.PlaySound(SasukeSounds.arrowBurst, gameObject);
            RgStrike.Shake(start + way * RinneganBossValues.takeLength * .5f, 4f, 0.6f, 150f);
            // Clients stop after the visuals; damage and burning happen only on the server.
            if (!NetworkServer.active) {
                return;
            }
            // Exposure is checked from 2.5 m above the strip's start; the copies into locals give
            // the lambdas fixed values.
            Vector3 origin = start + Vector3.up * 2.5f;
            Vector3 hitStart = start;
            Vector3 hitWay = way;
            // Hit is handed this empty set; every health component found in it afterwards that
            // still has a body is set alight by AmaterasuBurn.
            System.Collections.Generic.HashSet<HealthComponent> first = new System.Collections.Generic.HashSet<HealthComponent>();
            // Each target hit is pushed 2500 along the strip and 900 upward.
            RgStrike.Hit(characterBody, body => RgStrike.InStrip(hitStart, hitWay, RinneganBossValues.takeLength, RinneganBossValues.takeHalfWidth, body, 10f)
                        && RgStrike.Exposed(origin, body),
                RinneganBossValues.takeDamage, body => hitWay * 2500f + Vector3.up * 900f, DamageTypeCombo.GenericSecondary, 1f, first, SasukeAssets.hitSparkEffect);
            foreach (HealthComponent hc in first) {
                if (hc && hc.body) {
                    AmaterasuBurn.Ignite(hc.body, characterBody);
                }
            }
        }

        public override void OnExit() {
            // Destroys the arrow if the state ends before the loose.
            if (arrow) {
                Object.Destroy(arrow);
            }
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.Death;
        }
    }
}
