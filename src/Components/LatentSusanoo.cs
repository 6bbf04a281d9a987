using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Hits on the body bank tomoe, and one string of three blows fires when six are held, each adding a
    // manifestation that lasts 15 seconds and raises the damage of later strings:
    //   0.22s  sweep   - at the strike point
    //   0.30s  slam    - at the ground under the strike point, stunning
    //   0.10s  blade   - in front of the body, ignoring line of sight
    // Fractional tomoe carry across strings.
    public class LatentSusanoo : MonoBehaviour {
        enum Blow { Sweep, Slam, Blade }
        struct Pending {
            public Blow blow;
            public float showAt, landAt;
            public bool shown;
            public Vector3 point, toward;
            public int held;
        }

        // The most manifestations carried in the buff count.
        public const int syncedCap = 255;
        /// <summary>
        /// freshHit is how recent a hit must be to start or steer a string. linger is the idle gap
        /// kept after the last blade lands.
        /// </summary>
        const float freshHit = 0.8f, linger = 0.25f;

        readonly System.Collections.Generic.Queue<float> expiries = new();
        readonly System.Collections.Generic.List<Pending> blows = new();
        CharacterBody body;
        float tomoe;
        float busyUntil = float.NegativeInfinity, lastHitAt = float.NegativeInfinity;
        Vector3 lastPoint;
        int shownTomoe = -1, shownManifestations = -1;   // -1 forces the first write
        float frozenAt = float.NaN;                      // set while the perfected transformation holds the charge

        #region sources
        // Server-only.
        public static void Fill(CharacterBody body, float amount, Vector3 point) {
            // Server-only. The component is added on the first tomoe, and TryBegin may fire a
            // string at once.
            if (!NetworkServer.active || !body || amount <= 0f) return;
            var s = body.GetComponent<LatentSusanoo>();
            if (!s) { s = body.gameObject.AddComponent<LatentSusanoo>(); s.body = body; }
            s.lastPoint = point;
            s.lastHitAt = Time.fixedTime;
            // Capped at 11 so that after a string takes 6, at most 5 remain, which is the most
            // Sync shows.
            s.tomoe = Mathf.Min(s.tomoe + amount, 11f);
            s.TryBegin();
            s.Sync();
        }

        // Adds tomoe without moving the strike point or refreshing the last hit.
        public static void Lend(CharacterBody body, float amount) {
            if (!NetworkServer.active || !body || amount <= 0f) return;
            var s = body.GetComponent<LatentSusanoo>();
            if (!s) { s = body.gameObject.AddComponent<LatentSusanoo>(); s.body = body; }
            // Because lastHitAt is not refreshed, these tomoe start a string only within 0.8 s of
            // a real hit. Otherwise they wait for the next Fill.
            s.tomoe = Mathf.Min(s.tomoe + amount, 11f);
            s.TryBegin();
            s.Sync();
        }

        // The points go straight into the manifestation ledger.
        public static void Grant(CharacterBody body, int points) {
            if (!NetworkServer.active || !body || points <= 0) return;
            var s = body.GetComponent<LatentSusanoo>();
            if (!s) { s = body.gameObject.AddComponent<LatentSusanoo>(); s.body = body; }
            // While the charge is frozen, new manifestations count from the freeze.
            float born = float.IsNaN(s.frozenAt) ? Time.fixedTime : s.frozenAt;
            // Adds manifestations without running a string. Each one expires 15 s after it is
            // born.
            for (int i = 0; i < points; i++) s.expiries.Enqueue(born + SasukeStaticValues.manifestationLifetime);
            s.Sync();
        }
        #endregion

        #region reads
        // The server reads its own ledger; a client reads the synced buff count.
        public static int Manifestations(CharacterBody body) {
            if (!body) return 0;
            var s = NetworkServer.active ? body.GetComponent<LatentSusanoo>() : null;
            // A client sees at most syncedCap, because the buff count is clamped there.
            return s ? s.expiries.Count : (SasukeBuffs.manifestationBuff ? body.GetBuffCount(SasukeBuffs.manifestationBuff) : 0);
        }

        /// <summary>
        /// Counts every manifestation now held. The blows in a string use the count taken when the
        /// string began.
        /// </summary>
        public static float Bonus(CharacterBody body) => 1f + Manifestations(body) * SasukeStaticValues.manifestationBonus;
        #endregion

        void TryBegin() {
            // Needs six tomoe, no string running or lingering, and a hit within freshHit.
            if (tomoe < SasukeStaticValues.tomoeCount || Time.fixedTime < busyUntil || Time.fixedTime - lastHitAt > freshHit) return;
            tomoe -= SasukeStaticValues.tomoeCount;
            Begin(lastPoint);
        }

        void Begin(Vector3 point) {
            float t0 = Time.fixedTime;
            // Taken before this string's own manifestation is queued, so a string never boosts
            // itself.
            int held = expiries.Count;
            blows.Add(new Pending { blow = Blow.Sweep, showAt = t0,            landAt = t0 + SasukeStaticValues.armDelay, point = point, held = held });
            blows.Add(new Pending { blow = Blow.Slam,  showAt = t0 + 0.36f,    landAt = t0 + 0.36f + SasukeStaticValues.slamDelay, point = point, held = held });
            // From t0: sweep lands at 0.22, slam at 0.66, blade at 0.82.
            blows.Add(new Pending { blow = Blow.Blade, showAt = t0 + 0.72f,    landAt = t0 + 0.72f + SasukeStaticValues.bladeDelay, point = point, held = held });
            // Busy until 1.07 s after the start.
            busyUntil = t0 + 0.72f + SasukeStaticValues.bladeDelay + linger;
            // Lasts the whole string plus linger. SusanooPresence shows the veil while it holds.
            if (SasukeBuffs.susanooBuff) body.AddTimedBuff(SasukeBuffs.susanooBuff, busyUntil - t0);
            // While the charge is frozen, it counts from the freeze, as a grant does.
            expiries.Enqueue((float.IsNaN(frozenAt) ? t0 : frozenAt) + SasukeStaticValues.manifestationLifetime);
            // Records the held count including the manifestation this string just added.
            SusanooStats.Count(held + 1);
        }

        void FixedUpdate() {
            if (!NetworkServer.active || !body) return;
            bool alive = body.healthComponent && body.healthComponent.alive;
            for (int i = 0; i < blows.Count; i++) {
                var b = blows[i];
                if (!b.shown && b.showAt <= Time.fixedTime) {
                    b.shown = true;
                    // The strike point is only fixed when the blow appears. Until then a fresh hit
                    // moves it.
                    if (Time.fixedTime - lastHitAt <= freshHit) b.point = lastPoint;   // a fresh hit still steers
                    b.toward = Toward(b.point);
                    // A dead body's blows are still marked shown and later removed, but they spawn
                    // no effect and deal no damage.
                    if (alive) Show(b);
                    blows[i] = b;
                }
            }
            // Walks backwards so RemoveAt does not skip the next entry.
            for (int i = blows.Count - 1; i >= 0; i--) {
                if (blows[i].landAt <= Time.fixedTime) {
                    var b = blows[i]; blows.RemoveAt(i);
                    if (alive) Land(b);
                }
            }
            // The manifestations stop expiring while the perfected transformation holds; on leaving it every
            // expiry is pushed back by the time spent frozen.
            bool changed = false;
            bool perfected = PerfectSusanoo.PerfectContent.Transformed(body);
            if (perfected && float.IsNaN(frozenAt)) frozenAt = Time.fixedTime;
            else if (!perfected && !float.IsNaN(frozenAt)) {
                float paused = Time.fixedTime - frozenAt; frozenAt = float.NaN;
                // Cycles the queue exactly once, keeping its order. Frozen for 4 s, an expiry at
                // 20 moves to 24.
                for (int i = expiries.Count; i > 0; i--) expiries.Enqueue(expiries.Dequeue() + paused);
            }
            // Nothing expires while perfected.
            while (!perfected && expiries.Count > 0 && expiries.Peek() <= Time.fixedTime) {
                expiries.Dequeue();
                changed = true;
            }
            // Tomoe banked while a string ran get another chance once it clears. Sync writes only
            // real changes.
            if (blows.Count == 0 && tomoe >= SasukeStaticValues.tomoeCount) { TryBegin(); changed = true; }
            if (changed) Sync();
        }

        Vector3 Toward(Vector3 point) {
            Vector3 flat = point - body.corePosition; flat.y = 0f;
            // When the point sits at the body's center, the facing is used instead.
            if (flat.sqrMagnitude < 0.01f) flat = body.characterDirection ? body.characterDirection.forward : body.transform.forward;
            return flat.normalized;
        }

        void Show(Pending blow) {
            var rot = Quaternion.LookRotation(blow.toward);
            // The effects' genericUInt carries whether the fury state is on.
            uint oni = SasukeKizuna.OniFury(body) ? OniEdge.flag : 0u;
            switch (blow.blow) {
                case Blow.Sweep:
                    if (SasukeAssets.susanooArmEffect) {
                        // Pulled back along the strike's ground line, never more than 3 units above his feet.
                        Vector3 feet = blow.point - blow.toward * 4f;
                        feet.y = Mathf.Min(feet.y, body.footPosition.y + 3f);
                        EffectManager.SpawnEffect(SasukeAssets.susanooArmEffect,
                            new EffectData { origin = feet, rotation = rot, scale = 1f, genericUInt = oni }, true);
                    }
                    break;
                case Blow.Slam:
                    if (SasukeAssets.susanooSlamEffect)
                        EffectManager.SpawnEffect(SasukeAssets.susanooSlamEffect,
                            new EffectData { origin = Ground(blow.point), rotation = rot, scale = 1f, genericUInt = oni }, true);
                    break;
                default: // rolled 8 degrees so the strike cuts across instead of arriving flat
                    if (SasukeAssets.susanooSweepEffect)
                        EffectManager.SpawnEffect(SasukeAssets.susanooSweepEffect,
                            new EffectData { origin = body.corePosition, rotation = rot * Quaternion.Euler(0f, 0f, -8f), scale = 13f, genericUInt = oni }, true);
                    break;
            }
        }

        // The ground under a point, else the point itself.
        static Vector3 Ground(Vector3 point) =>
            Physics.Raycast(point + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 6f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) ? hit.point : point;

        void Land(Pending blow) {
            // 8% per manifestation held at the start. With 5 held a sweep deals 1.2 * 1.4 = 1.68
            // times body damage.
            float bonus = 1f + blow.held * SasukeStaticValues.manifestationBonus;
            var attack = new BlastAttack {
                attacker = gameObject, inflictor = gameObject, teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf, falloffModel = BlastAttack.FalloffModel.None,
                crit = body.RollCrit(), damageType = DamageType.Generic, procCoefficient = SasukeStaticValues.susanooProcCoefficient
            };
            switch (blow.blow) {
                case Blow.Sweep:
                    attack.position = blow.point; attack.radius = SasukeStaticValues.armRadius; attack.baseDamage = SasukeStaticValues.armDamageCoefficient * bonus * body.damage; attack.baseForce = 500f;
                    // Cross(up, toward) points to the strike's right, so the push throws targets
                    // left with a small lift.
                    attack.bonusForce = Vector3.Cross(Vector3.up, blow.toward) * -500f + Vector3.up * 150f;
                    break;
                case Blow.Slam:
                    attack.position = Ground(blow.point); attack.radius = SasukeStaticValues.slamRadius; attack.baseDamage = SasukeStaticValues.slamDamageCoefficient * bonus * body.damage; attack.baseForce = 700f;
                    attack.bonusForce = Vector3.up * 500f;
                    attack.damageType.damageType |= DamageType.Stun1s;
                    break;
                default:
                    // 6.5 units out rather than at the point, so targets close in front of the body are still hit.
                    attack.position = body.corePosition + blow.toward * 6.5f; attack.radius = 7.5f; attack.baseDamage = SasukeStaticValues.bladeDamageCoefficient * bonus * body.damage; attack.baseForce = 400f;
                    attack.bonusForce = blow.toward * 500f + Vector3.up * 150f; attack.losType = BlastAttack.LoSType.None;
                    break;
            }
            SasukeDamage.MarkArm(attack);
            // The landed hook runs only when at least one target was hit.
            if (attack.Fire().hitCount > 0) SasukeKizuna.SusanooBlowLanded(body, attack.position);
            uint oni = SasukeKizuna.OniFury(body) ? OniEdge.flag : 0u;
            // The slam's contact at the same ground point its hitbox uses; the sweep gets a smaller one.
            if (blow.blow == Blow.Slam) {
                if (SasukeAssets.susanooImpactEffect)
                    EffectManager.SpawnEffect(SasukeAssets.susanooImpactEffect,
                        new EffectData { origin = attack.position, scale = 6.5f, genericUInt = oni }, true);
            } else if (blow.blow == Blow.Sweep && SasukeAssets.susanooImpactEffect) {
                EffectManager.SpawnEffect(SasukeAssets.susanooImpactEffect,
                    new EffectData { origin = attack.position, scale = 2.7f, genericUInt = oni }, true);
            }
            // One contact sound per blow.
            if (SasukeAssets.susanooHitSound) EffectManager.SimpleSoundEffect(SasukeAssets.susanooHitSound.index, attack.position, true);
            // Every blow that fires feeds the gauge by 1, whether or not it hits.
            OgiGauge.Add(body, SasukeStaticValues.gaugePerSusanooBlow);
        }

        #region sync
        void Sync() {
            // Tomoe are shown as whole counts up to five; manifestations up to the synced cap.
            int shown = Mathf.Clamp(Mathf.FloorToInt(tomoe), 0, 5);
            // The -1 start values make the first call write both counts. After that, only changes
            // are written.
            if (shown != shownTomoe && SasukeBuffs.tomoeBuff) { shownTomoe = shown; body.SetBuffCount(SasukeBuffs.tomoeBuff.buffIndex, shown); }
            int manifestations = Mathf.Min(expiries.Count, syncedCap);
            if (manifestations != shownManifestations && SasukeBuffs.manifestationBuff) {
                shownManifestations = manifestations;
                body.SetBuffCount(SasukeBuffs.manifestationBuff.buffIndex, manifestations);
            }
        }
        #endregion
    }

    // Shows the Susanoo veil on any copy of the body that carries the Susanoo buff.
    public class SusanooPresence : MonoBehaviour {
        CharacterBody body;
        void Awake() => body = GetComponent<CharacterBody>();
        void Update() {
            if (body && SasukeBuffs.susanooBuff && body.HasBuff(SasukeBuffs.susanooBuff))
                SusanooVeil.Show(gameObject, 0.15f, false);
        }
    }

    // How many strings ran, with how many manifestations held; reset on each report.
    public static class SusanooStats {
        static int strikes, manifestations, most;
        public static void Count(int held) { strikes++; manifestations += held; most = Mathf.Max(most, held); }
        public static string Report() {
            // The Max(1, ...) keeps the average at 0.0 when no string ran.
            string s = "\n" + $"    susanoo: {strikes} strings of 3 blows, manifestations avg {manifestations / (float)Mathf.Max(1, strikes):0.0}, most {most};";
            most = manifestations = strikes = 0; return s;
        }
    }
}
