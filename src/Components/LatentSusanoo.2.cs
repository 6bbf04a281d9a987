using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Hits fill tomoe; six of them start a Susanoo string of three blows (sweep, slam, blade).
    // Every string counts as a manifestation for fifteen seconds, and each manifestation held
    // when a string begins raises that string's damage.
    public class LatentSusanoo : MonoBehaviour {
        public const int syncedCap = 255;
        private const float freshHit = 0.8f;   // nothing struck in this long counts as "battle's running"
        private const float linger = 0.25f;   // after the last blow, before another can be drawn

        private enum Blow { Sweep, Slam, Blade }

        private struct Pending {
            public Blow blow;
            public float showAt;     // the moment the effect goes off in front of him
            public float landAt;     // the moment the force does
            public bool shown;
            public Vector3 point;    // the struck enemy's position at hit time
            public Vector3 toward;   // his way toward it
            public int held;         // how many he had drawn when the hit began - the damage is measured against this
        }

        private readonly Queue<float> expiries = new Queue<float>();
        private readonly List<Pending> blows = new List<Pending>();
        private CharacterBody body;
        private float tomoe;
        private float busyUntil = float.NegativeInfinity;   // swinging - the form doesn't run out mid-blow
        private float lastHitAt = float.NegativeInfinity;
        private Vector3 lastPoint;     // where the last hit was struck
        private int shownTomoe = -1;
        private int shownManifestations = -1;

        /// <summary>
        /// Server-only entry point. The component is added on the first fill, so a body never hit
        /// has none. Tomoe are capped at 11, so at most one full string plus five tomoe can be
        /// banked at once.
        /// </summary>
        public static void Fill(CharacterBody body, float amount, Vector3 point) {
            if (!NetworkServer.active || !body || amount <= 0f) return;
            LatentSusanoo latent = body.GetComponent<LatentSusanoo>();
            if (!latent) {
                latent = body.gameObject.AddComponent<LatentSusanoo>();
                latent.body = body;
            }
            latent.lastPoint = point;
            latent.lastHitAt = Time.fixedTime;
            // The cap keeps surplus hits from stacking many strings; with 11 stored, one string
            // leaves 5 for the next.
            latent.tomoe = Mathf.Min(latent.tomoe + amount, 11f);
            latent.TryBegin();
            latent.Sync();
        }

        /// <summary>
        /// Each point is one manifestation that lasts 15 seconds. Points granted together all
        /// expire in the same tick.
        /// </summary>
        public static void Grant(CharacterBody body, int points) {
            if (!NetworkServer.active || !body || points <= 0) return;
            LatentSusanoo latent = body.GetComponent<LatentSusanoo>();
            if (!latent) {
                latent = body.gameObject.AddComponent<LatentSusanoo>();
                latent.body = body;
            }
            float expiry = Time.fixedTime + 15f;
            for (int i = 0; i < points; i++)
                latent.expiries.Enqueue(expiry);
            latent.Sync();
        }

        /// <summary>
        /// On the server the live queue is authoritative. Clients have no component here and read
        /// the synced buff count instead, which Sync caps at syncedCap.
        /// </summary>
        public static int Manifestations(CharacterBody body) {
            if (!body) return 0;
            LatentSusanoo latent = NetworkServer.active ? body.GetComponent<LatentSusanoo>() : null;
            if (!latent) {
                if (!SasukeBuffs.manifestationBuff) return 0;
                return body.GetBuffCount(SasukeBuffs.manifestationBuff);
            }
            return latent.expiries.Count;
        }

        /// <summary>
        /// Each manifestation adds 8%. With 3 held the bonus is 1 + 3 × 0.08 = 1.24.
        /// </summary>
        public static float Bonus(CharacterBody body) {
            return 1f + Manifestations(body) * 0.08f;
        }

        private void TryBegin() {
            // A string starts only with six tomoe, only when no string is still swinging, and only
            // within freshHit of a hit. Banked tomoe therefore wait for the next hit instead of
            // firing at nothing.
            if (tomoe < 6f || Time.fixedTime < busyUntil || Time.fixedTime - lastHitAt > freshHit) return;
            tomoe -= 6f;
            Begin(lastPoint);
        }

        /// <summary>
        /// Blow timings: the sweep lands at +0.22, the slam shows at 0.36 and lands at 0.66, the
        /// blade shows at 0.72 and lands at 0.82. The form stays busy until 1.07.
        /// </summary>
        private void Begin(Vector3 point) {
            float now = Time.fixedTime;
            // Read before this string's own manifestation is queued, so a string never boosts
            // itself.
            int held = expiries.Count;
            blows.Add(new Pending { blow = Blow.Sweep, showAt = now, landAt = now + 0.22f, point = point, held = held });
            blows.Add(new Pending { blow = Blow.Slam, showAt = now + 0.36f, landAt = now + 0.36f + 0.3f, point = point, held = held });
            blows.Add(new Pending { blow = Blow.Blade, showAt = now + 0.72f, landAt = now + 0.72f + 0.1f, point = point, held = held });
            busyUntil = now + 0.72f + 0.1f + linger;
            if (SasukeBuffs.susanooBuff)
                body.AddTimedBuff(SasukeBuffs.susanooBuff, busyUntil - now);
            // The string adds its own manifestation only after the blows are scheduled. Stats
            // record the new total.
            expiries.Enqueue(now + 15f);
            SusanooStats.Count(held + 1);
        }

        private void FixedUpdate() {
            if (!NetworkServer.active || !body) return;
            bool alive = body.healthComponent && body.healthComponent.alive;

            // Show pass: the point is re-aimed to the latest hit if that hit is still fresh, so
            // later blows follow a moving fight. Effects are skipped once he is dead, but the blow
            // is still consumed.
            for (int i = 0; i < blows.Count; i++) {
                Pending pending = blows[i];
                if (!pending.shown && pending.showAt <= Time.fixedTime) {
                    pending.shown = true;
                    if (Time.fixedTime - lastHitAt <= freshHit)
                        pending.point = lastPoint;
                    pending.toward = Toward(pending.point);
                    if (alive) Show(pending);
                    blows[i] = pending;
                }
            }

            // Walks backwards so RemoveAt does not skip entries.
            for (int i = blows.Count - 1; i >= 0; i--) {
                if (blows[i].landAt <= Time.fixedTime) {
                    Pending pending = blows[i];
                    blows.RemoveAt(i);
                    if (alive) Land(pending);
                }
            }

            bool changed = false;
            // Expiries are queued in time order, since each one is now plus 15, so popping from
            // the front is enough.
            while (expiries.Count > 0 && expiries.Peek() <= Time.fixedTime) {
                expiries.Dequeue();
                changed = true;
            }
            // Banked tomoe can start the next string once the current one has fully landed.
            // TryBegin still requires a fresh hit.
            if (blows.Count == 0 && tomoe >= 6f) {
                TryBegin();
                changed = true;
            }
            if (changed) Sync();
        }

        private Vector3 Toward(Vector3 point) {
            Vector3 direction = point - body.corePosition;
            direction.y = 0f;
            // If the target is nearly under him (under 0.1 m flat distance), his facing is used so
            // LookRotation never gets a zero vector.
            if (direction.sqrMagnitude < 0.01f)
                direction = body.characterDirection ? body.characterDirection.forward : body.transform.forward;
            return direction.normalized;
        }

        private void Show(Pending blow) {
            Quaternion rotation = Quaternion.LookRotation(blow.toward);
            switch (blow.blow) {
                case Blow.Sweep:
                    if (SasukeAssets.susanooArmEffect) {
                        Vector3 origin = blow.point - blow.toward * 4f;
                        // The arm origin is kept no higher than 3 m above his feet so the sweep
                        // does not spawn high in the air over airborne targets.
                        origin.y = Mathf.Min(origin.y, body.footPosition.y + 3f);
                        EffectManager.SpawnEffect(SasukeAssets.susanooArmEffect,
                            new EffectData { origin = origin, rotation = rotation, scale = 1f }, true);
                    }
                    break;
                case Blow.Slam:
                    if (SasukeAssets.susanooSlamEffect)
                        EffectManager.SpawnEffect(SasukeAssets.susanooSlamEffect,
                            new EffectData { origin = Ground(blow.point), rotation = rotation, scale = 1f }, true);
                    break;
                default:
                    if (SasukeAssets.susanooSweepEffect)
                        EffectManager.SpawnEffect(SasukeAssets.susanooSweepEffect,
                            new EffectData { origin = body.corePosition, rotation = rotation * Quaternion.Euler(0f, 0f, -8f), scale = 13f }, true);
                    break;
            }
        }

        /// <summary>
        /// Snaps to the floor within 6 m below. If nothing is found, the original point is used.
        /// </summary>
        private static Vector3 Ground(Vector3 point) {
            if (Physics.Raycast(point + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 6f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point;
            return point;
        }

        private void Land(Pending blow) {
            // Uses the count captured when the string began, not the live one, so expiries
            // mid-string do not shrink it.
            float bonus = 1f + blow.held * 0.08f;
            BlastAttack blast = new BlastAttack {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = body.RollCrit(),
                damageType = DamageTypeCombo.Generic,
                procCoefficient = 1f
            };
            switch (blow.blow) {
                case Blow.Sweep:
                    blast.position = blow.point;
                    blast.radius = 6f;
                    blast.baseDamage = 1.2f * bonus * body.damage;
                    blast.baseForce = 500f;
                    // The side push is perpendicular to his heading and sweeps enemies sideways,
                    // with a small lift.
                    blast.bonusForce = Vector3.Cross(Vector3.up, blow.toward) * -500f + Vector3.up * 150f;
                    break;
                case Blow.Slam:
                    blast.position = Ground(blow.point);
                    blast.radius = 6.5f;
                    blast.baseDamage = 2f * bonus * body.damage;
                    blast.baseForce = 700f;
                    blast.bonusForce = Vector3.up * 500f;
                    blast.damageType.damageType |= DamageType.Stun1s;
                    break;
                default:
                    blast.position = body.corePosition + blow.toward * 6.5f;
                    blast.radius = 7.5f;
                    blast.baseDamage = 1.6f * bonus * body.damage;
                    blast.baseForce = 400f;
                    blast.bonusForce = blow.toward * 500f + Vector3.up * 150f;
                    // The blade blast ignores line of sight so walls between him and the blade
                    // zone don't block it.
                    blast.losType = BlastAttack.LoSType.None;
                    break;
            }
            SasukeDamage.MarkArm(blast);
            if (blast.Fire().hitCount > 0)
                SasukeKizuna.SusanooBlowLanded(body, blast.position);

            if (blow.blow == Blow.Slam) {
                if (SasukeAssets.susanooImpactEffect)
                    EffectManager.SpawnEffect(SasukeAssets.susanooImpactEffect, new EffectData { origin = blast.position, scale = 6.5f }, true);
            } else if (blow.blow == Blow.Sweep && SasukeAssets.susanooImpactEffect) {
                EffectManager.SpawnEffect(SasukeAssets.susanooImpactEffect, new EffectData { origin = blast.position, scale = 2.7f }, true);
            }
            if (SasukeAssets.susanooHitSound)
                EffectManager.SimpleSoundEffect(SasukeAssets.susanooHitSound.index, blast.position, true);
            // Every landed blow feeds the Ogi gauge, whether it hit anything or not.
            OgiGauge.Add(body, 1f);
        }

        private void Sync() {
            // At most five tomoe are shown, because six or more immediately start a string.
            int tomoeShown = Mathf.Clamp(Mathf.FloorToInt(tomoe), 0, 5);
            if (tomoeShown != shownTomoe && SasukeBuffs.tomoeBuff) {
                shownTomoe = tomoeShown;
                body.SetBuffCount(SasukeBuffs.tomoeBuff.buffIndex, tomoeShown);
            }
            // Clamped to syncedCap for the synced buff count. Counts are sent only when they
            // change.
            int manifestationsShown = Mathf.Min(expiries.Count, syncedCap);
            if (manifestationsShown != shownManifestations && SasukeBuffs.manifestationBuff) {
                shownManifestations = manifestationsShown;
                body.SetBuffCount(SasukeBuffs.manifestationBuff.buffIndex, manifestationsShown);
            }
        }
    }
}
