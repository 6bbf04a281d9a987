/*
 * Five Susanoo attack states that share one pattern: OnEnter turns toward the current target,
 * starts an animation and, on the server only, draws the warning; FixedUpdate then runs a timeline
 * against fixedAge, with bool flags so each one-off event fires on a single tick even though it is
 * checked every tick. Damage is dealt only where NetworkServer.active holds, through RgStrike.Hit
 * with a per-body predicate. Only the authority picks the next state, a 1.5 second RgBossRest, or
 * the state hands off through KneelAfter. SusInPool is the shared clamp that keeps rush and leap
 * destinations inside the arena pool, and other states call it too.
 */
using System.Collections.Generic;
using EntityStates;
using HG;
using KizunaMod;
using RoR2;
using RoR2.Projectile;
using SasukeRinneganMod.Survivors.SasukeRinnegan;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    // ============================================================= susanoo ==================================

    /// <summary>low horizontal sweep over a wide sector in front of him - only hits those near the ground</summary>
    public class RgSusLow : RgSusState
    {
        /// <summary>
        /// Set on the strike tick so the sweep lands once, while FixedUpdate keeps running until
        /// the state changes at 2 seconds.
        /// </summary>
        bool struck;
        public override void OnEnter()
        {
            base.OnEnter();
            var at = TargetBody;
            if (at) Turn(at.footPosition);
            Play("SusSlash2", 1.8f, 0.1f, "BufferEmpty");
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
            // The sector warning lasts lowWindup, the same time the strike waits for, so the
            // telegraph runs out as the hit lands.
            if (NetworkServer.active) RgVfx.Warn(RgVfx.Shape.Sector, characterBody.footPosition, Forward, RinneganBossValues.lowRadius, RinneganBossValues.lowWindup, RgVfx.violet, RinneganBossValues.lowHalfAngle);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!struck && base.fixedAge >= RinneganBossValues.lowWindup)
            {
                struck = true;
                Util.PlaySound(SasukeSounds.susanooSwing, gameObject);
                if (NetworkServer.active)
                {
                    // Position and facing are copied into locals so the predicate and the effects
                    // below all use the values from the strike tick.
                    var apex = characterBody.footPosition;
                    var fwd = Forward;
                    // A body is hit only if it lies in the sector (apex raised by 2) and its feet
                    // are less than lowHeight above the ground found under them, so anyone jumping
                    // high enough is missed.
                    RgStrike.Hit(characterBody,
                        body => RgStrike.InSector(apex + Vector3.up * 2f, fwd, RinneganBossValues.lowRadius, RinneganBossValues.lowHalfAngle, body, 12f)
                             && body.footPosition.y - RgStrike.Ground(body.footPosition, 0.5f, 12f).y < RinneganBossValues.lowHeight,
                        RinneganBossValues.lowDamage, body => fwd * 2000f + Vector3.up * 400f, DamageTypeCombo.GenericPrimary, 1f, null, SasukeAssets.hitSparkEffect);
                    for (var i = 0; i < 5; i++)
                    {
                        // i / 4 for i = 0..4 gives -90, -45, 0, 45 and 90 degrees, spreading five
                        // sweep effects across the front half circle at 0.6 of the radius.
                        var deg = Mathf.Lerp(-90f, 90f, i / 4f);
                        var p = RgStrike.Ground(apex + Quaternion.AngleAxis(deg, Vector3.up) * fwd * RinneganBossValues.lowRadius * 0.6f, 6f, 12f);
                        Fx(SasukeAssets.susanooSweepEffect, p + Vector3.up * 2f, 6f, true);
                    }
                    RgStrike.Shake(apex, 2f, 0.3f, 80f);
                }
            }
            // The exit comes at a fixed 2 seconds, so the sweep only fires if lowWindup is shorter
            // than that.
            if (isAuthority && base.fixedAge >= 2f) outer.SetNextState(new RgBossRest { duration = 1.5f });
        }
        public override void OnExit() { Release(); base.OnExit(); }
        /// <summary>
        /// Unlike the Death priority of the other states here, this one can be cut short by
        /// anything of PrioritySkill or higher.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    /// <summary>Amaterasu wave sent forward from just in front of him</summary>
    public class RgSusWave : RgSusState
    {
        bool sent;
        public override void OnEnter()
        {
            base.OnEnter();
            var at = TargetBody;
            if (at) Turn(at.footPosition);
            Play("SusSlash3", 1.6f, 0.1f, "BufferEmpty");
            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!sent && base.fixedAge >= RinneganBossValues.waveWindup)
            {
                sent = true;
                Util.PlaySound(SasukeSounds.susanooSwing, gameObject);
                // The wave starts 6 units ahead of his feet, along the facing set in OnEnter and
                // kept by Hold.
                var from = characterBody.footPosition + Forward * 6f;
                // Begin is called on every peer, and the server flag says which copy owns the
                // damage; damage is damageStat times waveDamage, with crit rolled here.
                PerfectSusanoo.AmaterasuWave.Begin(gameObject, from, Forward, true, NetworkServer.active, damageStat * RinneganBossValues.waveDamage, RollCrit());
                RgStrike.Shake(from, 2f, 0.3f, 60f);
            }
            if (isAuthority && base.fixedAge >= 1.9f) outer.SetNextState(new RgBossRest { duration = 1.5f });
        }
        public override void OnExit() { Release(); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    /// <summary>a straight dash along the warned line, followed by bolts from the sky along the path he took</summary>
    public class RgSusRush : RgSusState
    {
        /// <summary>
        /// Three phases in order: crouching until rushing, dashing until done, then waiting for the
        /// bolts.
        /// </summary>
        bool rushing, done, bolted;
        float rushAt, doneAt;
        Vector3 from, to;
        /// <summary>
        /// The same set is given to every tick's Hit during the dash, so the set carries who has
        /// already been struck from tick to tick.
        /// </summary>
        readonly HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
        float length;

        public override void OnEnter()
        {
            base.OnEnter();
            var at = TargetBody;
            if (at) Turn(at.footPosition);
            Play("SusDashStart", 1f, 0.1f, "SusCast");
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
            from = characterBody.footPosition;
            // the warning is where he goes, not where you stand
            length = RinneganBossValues.rushLength;
            // The strip warning lasts rushCrouch, so it vanishes as the dash begins.
            if (NetworkServer.active) RgVfx.Warn(RgVfx.Shape.Strip, from, Forward, length, RinneganBossValues.rushCrouch, RgVfx.storm, 14f);
        }

        /// <summary>
        /// Clamps a point into the arena pool. With poolRadius 50 the inner limit is 32, so a point
        /// 40 units out flat is pulled back to 32 along the same direction, keeping its height over
        /// the pool, then grounded; a pool of radius 20 gives max(5, 2) = 5.
        /// </summary>
        internal static Vector3 SusInPool(Vector3 point)
        {
            var a = KizunaArena.current;
            // Without an arena the point comes back as given, not grounded.
            if (a == null || a.poolRadius <= 0f) return point;                      // no arena, no fence
            // Raising y to the pool level keeps the ground probe from starting below the water.
            point.y = Mathf.Max(point.y, a.pool.y);
            var off = RgStrike.Flat(point - a.pool);
            var inner = Mathf.Max(5f, a.poolRadius - 18f);                          // nobody is placed at the edge or on the far side of the wall
            return off.magnitude <= inner ? RgStrike.Ground(point, 10f, 30f)        // pinned to the island
                                          : RgStrike.Ground(a.pool + off.normalized * inner + Vector3.up * (point.y - a.pool.y), 10f, 30f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!rushing)
            {
                Hold();
                if (fixedAge >= RinneganBossValues.rushCrouch)
                {
                    rushing = true; rushAt = fixedAge;
                    from = characterBody.footPosition;
                    // The destination is clamped into the pool, so the dash can be shorter than
                    // length.
                    to = SusInPool(from + Forward * length);
                    // The animation runs for length divided by rushSpeed.
                    Play("SusDash", length / RinneganBossValues.rushSpeed, 0.05f, "SusCast");
                    Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
                    if (isAuthority && characterMotor) characterMotor.Motor.ForceUnground(0.2f);   // the hop, so he clears what is under him
                }
                return;
            }
            if (!done)
            {
                // Progress along the dash; at 60 units and speed 120 the dash takes 0.5 seconds,
                // and the 0.1 floor keeps a zero-length dash from dividing by zero.
                var t = Mathf.Clamp01((fixedAge - rushAt) / Mathf.Max(0.1f, Vector3.Distance(from, to) / RinneganBossValues.rushSpeed));
                PlaceFeet(Vector3.Lerp(from, to, t));
                if (NetworkServer.active)
                {
                    var here = characterBody.footPosition;
                    // Each tick tests a circle around where his feet are now.
                    RgStrike.Hit(characterBody, body => RgStrike.InCircle(here, RinneganBossValues.rushHalfWidth, body, 20f, 6f),
                        RinneganBossValues.rushDamage, RgStrike.Away(here, 2000f, 800f), DamageTypeCombo.GenericUtility, 1f, struck, SasukeAssets.hitSparkEffect);
                }
                // On arrival the feet are let go, then Hold takes over again below.
                if (t >= 1f) { done = true; doneAt = fixedAge; Release(); }
                return;
            }
            Hold();
            if (!bolted && fixedAge - doneAt >= RinneganBossValues.rushBoltDelay)
            {
                bolted = true;
                // i runs 0..6, so seven bolts fall evenly along the path, one on each end.
                for (var i = 0; i <= 6; i++) PerfectSusanoo.PerfectFx.SkyBolt(Vector3.Lerp(from, to, i / 6f), 30f, 1f);
                Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
                if (NetworkServer.active)
                {
                    var f0 = from; var way = to - from;
                    // The bolts cover the whole strip from start to end, with no knockback and no
                    // shared struck set.
                    RgStrike.Hit(characterBody, body => RgStrike.InStrip(f0, way, way.magnitude, RinneganBossValues.rushHalfWidth, body, 6f), RinneganBossValues.rushBoltDamage, null, DamageTypeCombo.GenericUtility, 0.5f);
                }
            }
            // The exit is timed from arrival, so the bolts only fire if rushBoltDelay is under 1
            // second.
            if (isAuthority && fixedAge - doneAt >= 1f) outer.SetNextState(new RgBossRest { duration = 1.5f });
        }
        public override void OnExit() { Release(); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    /// <summary>the great cut: he rises 10 above his feet, holds, comes back down and cuts along the warned line,
    /// then kneels</summary>
    public class RgSusGreat : RgSusState
    {
        bool cut;
        Vector3 feet;
        public override void OnEnter()
        {
            base.OnEnter();
            // All rising and falling is measured from the feet saved here.
            feet = characterBody.footPosition;
            var at = TargetBody;
            if (at) Turn(at.footPosition);
            Play("SusCast", 2.2f, 0.1f, "BufferEmpty");
            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
            Say(SasukeVoiceLines.Finisher, 0.8f, false);
            // the line is telegraphed for the whole cast
            start = feet; way = Forward;
            if (NetworkServer.active) RgVfx.Warn(RgVfx.Shape.Strip, start, way, RinneganBossValues.greatLength, 2.2f, RgVfx.violet, 8f);
            // Ungrounding him lets PlaceFeet lift him without the motor snapping him back to the
            // floor.
            if (isAuthority && characterMotor) characterMotor.Motor.ForceUnground(0.2f);
        }
        /// <summary>
        /// Filled in OnEnter, so the cut follows the line that was warned even though he turns
        /// nothing in between.
        /// </summary>
        Vector3 start, way;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // 1.0 up, held, 0.4 down
            if (fixedAge < RinneganBossValues.greatRise) PlaceFeet(feet + Vector3.up * 10f * Mathf.SmoothStep(0f, 1f, fixedAge / RinneganBossValues.greatRise));
            else PlaceFeet(feet + Vector3.up * 10f * Mathf.Clamp01(1f - (fixedAge - 1f - 1.2f) / 0.4f));
            // The cut fires at 2.2 seconds, the moment the descent starts: the fall formula gives
            // 1 - (age - 2.2) / 0.4, so at 2.4 he is 5 up and at 2.6 he is back on his saved feet.
            if (!cut && fixedAge >= 2.2f)
            {
                cut = true;
                Play("SusSlash3", 0.8f, 0.03f, "BufferEmpty");
                Util.PlaySound(SasukeSounds.susanooSwing, gameObject);
                Util.PlaySound(SasukeSounds.susanooHit, gameObject);
                // Six slam effects at 1/6 through 6/6 of the line, each dropped to the ground.
                for (var i = 1; i <= 6; i++) Fx(SasukeAssets.susanooSlamEffect, RgStrike.Ground(start + way * RinneganBossValues.greatLength * i / 6f, 8f, 20f), 6f, false);
                RgStrike.Shake(start + way * RinneganBossValues.greatLength * 0.5f, 4f, 0.5f, 120f);
                if (NetworkServer.active)
                    RgStrike.Hit(characterBody, body => RgStrike.InStrip(start, way, RinneganBossValues.greatLength, RinneganBossValues.greatHalfWidth, body, 10f),
                        RinneganBossValues.greatDamage, body => way * 2500f + Vector3.up * 1000f, DamageTypeCombo.GenericSpecial, 1f, null, SasukeAssets.hitSparkEffect);
            }
            // Kneeling begins at 2.8 seconds, 0.6 after the cut.
            if (fixedAge >= 0.8f + 2f) KneelAfter();
        }
        public override void OnExit() { Release(); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    /// <summary>Chidori - he charges, commits the aim, leaps to just short of the target inside the pool and lands with a
    /// two-ring burst: the first small and close, the second wide</summary>
    public class RgSusChidori : RgSusState
    {
        /// <summary>
        /// ramming and landed split the state into gathering, leaping and lying still.
        /// </summary>
        bool ramming, landed;
        Vector3 to;
        KizunaLeap way;
        float ramAt, landedAt;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("SusChidoriStart", 0.4f, 0.1f, "SusCast");
            PerfectSusanoo.HandChidori.Light(this);
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
            Say(SasukeVoiceLines.Chidori);
            var aim = TargetBody;
            if (aim) Turn(aim.footPosition);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!ramming)
            {
                Hold();
                var aim = TargetBody;
                // While gathering he keeps turning toward the target, by a step scaled to the tick
                // length rather than all at once.
                if (aim) Turn(aim.footPosition, 60f * Time.fixedDeltaTime);
                // The window is 1.5 ticks wide, so the hold animation starts on one tick past 0.4
                // seconds.
                if (fixedAge >= 0.4f && fixedAge < 0.4f + Time.fixedDeltaTime * 1.5f) Play("SusChidoriHold", 0.6f, 0.1f, "SusCast");
                // A null aim is allowed; Ram then aims 30 units ahead.
                if (fixedAge >= RinneganBossValues.chidoriSusGather) Ram(aim);
                return;
            }
            if (!landed)
            {
                var t = Mathf.Clamp01((fixedAge - ramAt) / way.Duration);
                PlaceFeet(way.At(t));
                if (t >= 1f) Land();
                return;
            }
            Hold();   // kneeling lies still
            if (isAuthority && fixedAge - landedAt >= 1f) outer.SetNextState(new RgBossRest { duration = 1.5f });
        }

        void Ram(CharacterBody aim)
        {
            ramming = true; ramAt = fixedAge;
            var at = aim ? aim.footPosition : characterBody.footPosition + Forward * 30f;
            // If the target is within 1 unit on the flat plane, the current facing stands in for
            // the direction.
            var dir = RgStrike.Flat(at - characterBody.footPosition); dir = dir.sqrMagnitude > 1f ? dir.normalized : Forward;
            // stopped short of the target
            to = RgSusRush.SusInPool(at - dir * 10f);     // and on the island
            way = KizunaLeap.Plan(characterBody.footPosition, to, /*speed*/ RinneganBossValues.chidoriSusSpeed, /*settle*/ 0.4f, /*landed*/ 1.6f, 3f);
            Face(at);
            // The release animation lasts the whole leap plus 0.3 seconds.
            Play("SusChidoriRelease", way.Duration + 0.3f, 0.05f, "SusDash");

            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            if (isAuthority && characterMotor) characterMotor.Motor.ForceUnground(0.2f);
        }
        void Land()
        {
            landed = true; landedAt = fixedAge;
            PlaceFeet(to);
            PerfectSusanoo.HandChidori.PutOut(gameObject);
            // He faces the target and lands 10 short, so the burst 10 ahead falls near the target
            // unless SusInPool moved the landing.
            var burstAt = to + Forward * 10f;   // the burst is a little past the impact
            Fx(SasukeAssets.blackChidoriBurstEffect, burstAt + Vector3.up * 2f, 9f, false);
            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
            RgStrike.Shake(burstAt, 3f, 0.5f, 100f);
            if (!NetworkServer.active) return;
            // Both rings get this one set, so the wide ring can tell who the small ring already
            // struck.
            var struck = new HashSet<HealthComponent>();
            // the first close and small, the second wide
            RgStrike.Hit(characterBody, body => RgStrike.InCircle(burstAt, 5f, body, 12f, 4f), RinneganBossValues.chidoriSusDamage,
                         RgStrike.Away(burstAt, 2500f, 900f), DamageTypeCombo.GenericSecondary, 1f, struck, SasukeAssets.hitSparkEffect);
            RgStrike.Hit(characterBody, body => RgStrike.InCircle(burstAt, RinneganBossValues.chidoriSusBurstRadius, body, 12f, 4f), RinneganBossValues.chidoriSusBurstDamage,
                         RgStrike.Away(burstAt, 1800f, 700f), DamageTypeCombo.GenericSecondary, 1f, struck);
        }
        /// <summary>
        /// PutOut here too, so the hand Chidori goes out when the state is left before landing.
        /// </summary>
        public override void OnExit() { PerfectSusanoo.HandChidori.PutOut(gameObject); Release(); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
