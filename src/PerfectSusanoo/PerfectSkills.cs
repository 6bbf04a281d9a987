/*
 * Runs the Perfect Susanoo's attacks as entity states. PerfectSlash is a three-step sword combo:
 * each step opens timed hit windows on one hitbox group, drops lightning on the first targets cut
 * in steps 0 and 1, and launches an AmaterasuWave in step 2. The Chidori moves run as a chain,
 * PerfectChidoriGather to PerfectChidoriRush to PerfectChidoriStrike, and pass the charge forward
 * through a public field. All three states share one HandChidori ball per body, kept in a static
 * map. Each state puts the ball out on exit unless it is handing on to the next state in the
 * chain. Damage objects are built and fired on the authority, while buffs are added and removed
 * only on the server.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using SasukeRinneganMod.Forms;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo
{
    // ---------------------------------------------------------------------
    // The hits of the Perfect Susanoo's sword.  Every one shares _one_
    // hitbox (PerfectSlashGroup).
    // ---------------------------------------------------------------------

    public class PerfectSlash : BaseSkillState, SteppedSkillDef.IStepSetter, IFormState
    {
        /// <summary>
        /// Set by SteppedSkillDef through SetStep and synced by OnSerialize, so remote copies play
        /// the same swing. The Step property clamps it, so a value of 5 plays the third swing.
        /// </summary>
        public int step;

        /// <summary>
        /// Animation names per step, indexed by Step; each array has three entries to match the
        /// clamp range 0..2.
        /// </summary>
        private static readonly string[] ground = { "SusSlash1", "SusSlash2", "SusSlash3" };
        private static readonly string[] air = { "SusAirSlash1", "SusAirSlash2", "SusAirSlash3" };

        private bool inAir;
        private float duration;
        /// <summary>
        /// Fractions of duration that open and close each hit window. For example, a duration of
        /// 0.6 s and a start of 0.25 opens the window at 0.15 s. Entries in ends are read with the
        /// same index as starts.
        /// </summary>
        private float[] starts;
        private float[] ends;
        /// <summary>
        /// Filled only on the authority, so on other instances every entry stays null and
        /// FixedUpdate skips firing.
        /// </summary>
        private OverlapAttack[] attacks;
        /// <summary>
        /// One flag per window, so Swing's effects play once when the window opens and not on every
        /// tick.
        /// </summary>
        private bool[] entered;
        private bool waved;
        private bool crit;
        /// <summary>
        /// Reused buffer for OverlapAttack.Fire. It is cleared before each call, so Bolts sees only
        /// the hurtboxes hit on that tick.
        /// </summary>
        private readonly List<HurtBox> struck = new List<HurtBox>();
        /// <summary>
        /// Health components that already got a bolt in this slash. A failed Add skips repeats, so
        /// each target gets at most one bolt per state.
        /// </summary>
        private readonly HashSet<HealthComponent> bolted = new HashSet<HealthComponent>();

        public void SetStep(int i) => step = i;

        private int Step => Mathf.Clamp(step, 0, 2);

        public override void OnEnter()
        {
            base.OnEnter();

            // Air or ground is decided once on entry; a body without a characterMotor counts as
            // grounded.
            inAir = characterMotor && !characterMotor.isGrounded;
            // Base duration is divided by attack speed, so a 0.8 s swing at attack speed 2 lasts
            // 0.4 s. The hit windows scale with it because they are fractions.
            duration = (inAir ? PerfectStaticValues.airSlashDurations[Step] : PerfectStaticValues.slashDurations[Step]) / attackSpeedStat;
            starts = inAir ? PerfectStaticValues.airSlashStarts[Step] : PerfectStaticValues.slashStarts[Step];
            ends = inAir ? PerfectStaticValues.airSlashEnds[Step] : PerfectStaticValues.slashEnds[Step];

            // Aim mode outlasts the swing by half a second.
            StartAimMode(duration + 0.5f, false);
            PlayCrossfade("FullBody, Override", inAir ? air[Step] : ground[Step], "Roll.playbackRate", duration, 0.06f);

            // One crit roll is shared by every hit window, the bolts and the wave of this swing.
            crit = RollCrit();
            attacks = new OverlapAttack[starts.Length];
            entered = new bool[starts.Length];
            if (isAuthority)
            {
                for (int i = 0; i < starts.Length; i++)
                {
                    // Damage is looked up with Mathf.Min, so when a step lists fewer damage values
                    // than windows, the last value repeats. Three windows with two values use
                    // entries 0, 1 and 1.
                    var attack = new OverlapAttack
                    {
                        damageType = DamageType.Generic,
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        damage = PerfectStaticValues.slashDamage[Step][Mathf.Min(i, PerfectStaticValues.slashDamage[Step].Length - 1)] * damageStat,
                        procCoefficient = 1f,
                        hitEffectPrefab = SasukeAssets.hitSparkEffect,
                        pushAwayForce = PerfectStaticValues.slashPushForce,
                        forceVector = Vector3.up * 300f,
                        hitBoxGroup = FindHitBoxGroup("PerfectSlashGroup"),
                        isCrit = crit,
                    };
                    SasukeDamage.MarkPerfect(attack);
                    // Only the third swing carries the Amaterasu mark.
                    if (Step == 2) SasukeDamage.MarkAmaterasu(attack);
                    attacks[i] = attack;
                }
            }

            // Grounded swings slow the body, on the server only, until duration times
            // slashEarlyExits. At that point GetMinimumInterruptPriority also drops to Any.
            if (NetworkServer.active && !inAir) characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, duration * PerfectStaticValues.slashEarlyExits[Step]);

            StormVoice.Say(gameObject, Step == 2 ? SasukeVoiceLines.Finisher : SasukeVoiceLines.Grunt, Step == 2 ? 0.8f : 0.3f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Every window past its start is visited on every tick. The loop uses continue rather
            // than break, so later windows are still checked.
            for (int i = 0; i < starts.Length; i++)
            {
                if (fixedAge < duration * starts[i]) continue;
                if (!entered[i])
                {
                    entered[i] = true;
                    Swing(i);
                }

                // The same OverlapAttack is fired on every tick from the window's start through
                // duration times its end, and only on the authority.
                if (isAuthority && attacks[i] != null && fixedAge <= duration * ends[i])
                {
                    struck.Clear();
                    // Fire reports whether anything was hit this tick, and struck then holds those
                    // hurtboxes for Bolts.
                    if (attacks[i].Fire(struck))
                    {
                        Util.PlaySound(SasukeSounds.susanooHit, gameObject);
                        // Steps 0 and 1 call down bolts; step 2 uses the wave instead.
                        if (Step < 2) Bolts();
                    }
                }
            }

            // The wave only leaves the sword as the first swing comes out,
            // not at the moment the key is pressed.
            if (Step == 2 && !waved && starts.Length > 0 && fixedAge >= duration * starts[0])
            {
                waved = true;
                Wave();
            }

            // Only the authority ends the state; other instances follow through the state
            // machine's sync.
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        /// <summary>The sweep, sound and sword lightning of one swing.</summary>
        private void Swing(int i)
        {
            Util.PlayAttackSpeedSound(SasukeSounds.susanooSwing, gameObject, attackSpeedStat);
            // The sweep effect's roll alternates with (Step + i) parity. Step 1, window 0 is odd
            // and gets 200 degrees; step 0, window 0 gets -20.
            Vector3 sweep = PerfectFx.Level(GetAimRay().direction, transform.forward);
            PerfectFx.Spawn(SasukeAssets.susanooSweepEffect, PerfectFx.Chest(this),
                Quaternion.LookRotation(sweep) * Quaternion.Euler(0f, 0f, (Step + i) % 2 == 0 ? -20f : 200f), 9f);

            Transform tip = PerfectFx.Anchor(this, "SusanooSwordTip"), hilt = PerfectFx.Anchor(this, "SusanooSwordBase");
            // Both sword anchors must resolve; without them the blade lightning and flame bursts
            // are skipped, but the sweep and sounds still play.
            if (tip && hilt)
            {
                LightningBolt.Create(hilt.position, tip.position, 0.7f, 0.3f, false, true);
                LightningBolt.Create(hilt.position, tip.position, 0.35f, 0.22f, false, false);
                if (Step == 2)
                {
                    // Step 2 places three bursts along the blade, at 1/3.5, 2/3.5 and 3/3.5 of the
                    // way from hilt to tip, which is about 29%, 57% and 86%.
                    for (int n = 1; n <= 3; n++)
                        PerfectFx.Spawn(SasukeAssets.entonBurstEffect, Vector3.Lerp(hilt.position, tip.position, n / 3.5f), 1.6f);
                }
            }

            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
            // Camera recoil applies only to the controlling player.
            if (isAuthority) AddRecoil(-1f, -2f, -0.5f, 0.5f);
        }

        /// <summary>A small bolt falls on each of the first targets this swing cleaves.</summary>
        private void Bolts()
        {
            // Bolts is called only from the authority branch of FixedUpdate, so its blasts fire
            // only there. The called counter resets on each call, so slashBoltsMax caps bolts per
            // tick.
            int called = 0;
            foreach (HurtBox box in struck)
            {
                // Returning here comes before the Add, so a target cut off by the cap is not
                // recorded and can still get a bolt on a later tick.
                if (called >= PerfectStaticValues.slashBoltsMax) return;
                // The Add runs before the body check, so a health component without a body is
                // recorded and never tried again.
                if (!box || !box.healthComponent || !bolted.Add(box.healthComponent) || !box.healthComponent.body) continue;
                called++;
                Vector3 at = box.healthComponent.body.corePosition;
                PerfectFx.SkyBolt(at, 14f, 0.7f);
                PerfectFx.Spawn(SasukeAssets.blackChidoriBurstEffect, at, 2.4f, true);
                // A fixed 2.5-unit blast at the target's core, with no falloff, so other enemies
                // standing close also take the full bolt damage.
                var blast = new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    position = at,
                    radius = 2.5f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = damageStat * PerfectStaticValues.slashBoltDamage,
                    crit = crit,
                    damageType = DamageTypeCombo.GenericPrimary,
                    procCoefficient = 0.5f,
                    baseForce = 0f,
                };
                SasukeDamage.MarkPerfect(blast);
                blast.Fire();
            }
        }

        private void Wave()
        {
            Ray ray = GetAimRay();
            // Counts as ground when the motor is grounded or a ray from one unit above the feet
            // reaches world geometry within five units, which is roughly four units of height.
            // With no characterMotor the wave starts in the air from the chest.
            bool ground = characterMotor && (characterMotor.isGrounded || Physics.Raycast(characterBody.footPosition + Vector3.up, Vector3.down, 5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore));
            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
            // isAuthority is passed through, so every instance shows the wave but only the
            // authority's copy deals damage.
            AmaterasuWave.Begin(gameObject, ground ? characterBody.footPosition : PerfectFx.Chest(this), ray.direction, ground, isAuthority, damageStat * PerfectStaticValues.waveDamage, crit);
        }

        /// <summary>
        /// Lets any state cut in after the early-exit fraction of the swing; before that, only
        /// skill priority or higher can interrupt.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => fixedAge >= duration * PerfectStaticValues.slashEarlyExits[Step] ? InterruptPriority.Any : InterruptPriority.Skill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Only step is written; the window timings and animation are rebuilt from it on the
            // receiving side.
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }

    /// <summary>
    /// The Perfect Amaterasu wave: a torrent of black flame that runs along the
    /// ground, re-seating itself on whatever it is over so it follows dips and
    /// slopes, or flies straight along the aim when launched from the air.
    /// </summary>
    public class AmaterasuWave : MonoBehaviour
    {
        /// <summary>
        /// flameStep is the distance along the run between flame bursts. overGround is the height
        /// the wave point rides above the surface.
        /// </summary>
        private const float flameStep = 2.6f;
        private const float overGround = 1.4f;

        private GameObject owner;
        private bool authority;
        private bool alongGround;
        private float damage;
        private bool crit;
        private Vector3 direction;
        private Vector3 point;
        /// <summary>
        /// run is the distance travelled so far. flameAt is the run distance at which the next
        /// flame bursts; the first burst comes at 2 units.
        /// </summary>
        private float run;
        private float flameAt;
        /// <summary>
        /// Entity objects already hit, so each target takes the wave once over its whole length.
        /// </summary>
        private readonly HashSet<GameObject> struck = new HashSet<GameObject>();

        public static void Begin(GameObject owner, Vector3 from, Vector3 aim, bool alongGround, bool authority, float damage, bool crit)
        {
            // The wave is a new root object that drives itself, so it keeps running after the
            // slash state has ended.
            var wave = new GameObject("SasukeRinneganAmaterasuWave").AddComponent<AmaterasuWave>();
            wave.owner = owner;
            wave.authority = authority;
            wave.alongGround = alongGround;
            wave.damage = damage;
            wave.crit = crit;

            // A ground wave's direction goes through PerfectFx.Level, with the owner's forward, or
            // world forward if the owner is gone, as the fallback. An air wave keeps the full aim
            // direction.
            wave.direction = alongGround ? PerfectFx.Level(aim, owner ? owner.transform.forward : Vector3.forward) : aim.normalized;
            wave.point = alongGround ? from + Vector3.up * overGround : from;
            wave.flameAt = 2f;
        }

        private void FixedUpdate()
        {
            // A step's length is speed times the fixed step, capped by the range left. At a speed
            // of 60 and 0.02 s per step that gives 1.2 units, and the last step is shortened so
            // run lands on waveRange.
            float tick = Mathf.Min(PerfectStaticValues.waveSpeed * Time.fixedDeltaTime, PerfectStaticValues.waveRange - run);
            Vector3 next = point + direction * tick;

            // A ground wave reseats on whatever is below it, casting down from four units above
            // the next point for ten units. Over a gap with no hit, it keeps its straight-line
            // position.
            if (alongGround && Physics.Raycast(next + Vector3.up * 4f, Vector3.down, out RaycastHit hit, 10f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                next = hit.point + Vector3.up * overGround;
            }

            // Only the authority deals damage, and only while the owner still exists; the flames
            // carry on either way.
            if (authority && owner) Strike(point, next);

            run += tick;
            while (flameAt <= run)
            {
                // Each burst goes where flameAt was crossed within this step. If run moves from
                // 4.0 to 5.2 with flameAt at 4.6, the fraction is 1 - 0.6/1.2 = 0.5, the segment's
                // midpoint. A step shorter than 0.001 places it at next.
                Vector3 at = Vector3.Lerp(point, next, tick > 0.001f ? Mathf.Clamp01(1f - (run - flameAt) / tick) : 1f);
                PerfectFx.Spawn(SasukeAssets.entonBurstEffect, alongGround ? at - Vector3.up * 0.6f : at, 8f * (alongGround ? 0.3f : 0.26f));
                flameAt += flameStep;
            }

            point = next;
            // Ends at a run of 39.99, or once tick is zero or less. The Min above makes that
            // happen as soon as run has reached waveRange. A final, larger burst marks the end
            // point.
            if (run >= 39.99f || tick <= 0f)
            {
                PerfectFx.Spawn(SasukeAssets.entonBurstEffect, point, 3.6f);
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        /// <summary>Hits along this step's stretch of the wave, each target only once.</summary>
        private void Strike(Vector3 from, Vector3 to)
        {
            Vector3 seg = to - from;
            // A segment shorter than 0.01 units, a squared length below 0.0001, deals no damage
            // that step.
            if (seg.sqrMagnitude < 0.0001f) return;

            // One straight 4-unit-radius bullet covers exactly this step's segment. stopperMask 0
            // lets it pass through everything, and it only hits entity hurtboxes.
            var beam = new BulletAttack
            {
                owner = owner,
                weapon = owner,
                origin = from,
                aimVector = seg.normalized,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = damage,
                procCoefficient = 1f,
                radius = 4f,
                maxDistance = seg.magnitude,
                smartCollision = false,
                stopperMask = 0,
                hitMask = LayerIndex.entityPrecise.mask,
                force = 600f,
                isCrit = crit,
                hitEffectPrefab = SasukeAssets.hitSparkEffect,
                damageType = DamageTypeCombo.GenericPrimary,
                falloffModel = BulletAttack.FalloffModel.None,
                filterCallback = NotYetStruck,
                hitCallback = MarkStruck,
            };
            SasukeDamage.MarkPerfect(beam);
            SasukeDamage.MarkAmaterasu(beam);
            beam.Fire();
        }

        /// <summary>
        /// Skips hits with no entity object and entities already struck, then applies the default
        /// filter.
        /// </summary>
        private bool NotYetStruck(BulletAttack attack, ref BulletAttack.BulletHit hit)
            => hit.entityObject && !struck.Contains(hit.entityObject) && BulletAttack.defaultFilterCallback(attack, ref hit);

        /// <summary>
        /// The entity is recorded before the default hit callback applies damage, so later steps
        /// filter it out.
        /// </summary>
        private bool MarkStruck(BulletAttack attack, ref BulletAttack.BulletHit hit)
        {
            if (hit.entityObject) struck.Add(hit.entityObject);
            return BulletAttack.defaultHitCallback(attack, ref hit);
        }
    }

    // ---------------------------------------------------------------------
    // Lightning in the hand: Chidori — held, charged, and thrown as a dash.
    // Only one ball can be live per body at a time.
    // ---------------------------------------------------------------------

    /// <summary>
    /// The Chidori sphere seated in the Susanoo's hand: a lightning ball that
    /// follows the hand, throws off arcs, and clears itself once its body is gone.
    /// </summary>
    public class HandChidori : MonoBehaviour
    {
        /// <summary>
        /// Static map from body object to its live ball, shared by every state and instance. PutOut
        /// and OnDestroy remove entries.
        /// </summary>
        private static readonly Dictionary<GameObject, HandChidori> lit = new Dictionary<GameObject, HandChidori>();

        /// <summary>
        /// Returns the body's existing ball when there is one, so Gather and Rush keep the same
        /// sphere. Returns null when the prefab is not loaded.
        /// </summary>
        public static HandChidori Light(BaseState state)
        {
            var owner = state.outer.gameObject;
            HandChidori existing = Of(owner);
            if (existing) return existing;
            if (!SasukeAssets.entonChidoriPrefab) return null;

            Transform hand = PerfectFx.Anchor(state, "SusanooHandR");
            Vector3 at = hand ? hand.position : PerfectFx.Chest(state);
            var go = Instantiate(SasukeAssets.entonChidoriPrefab, at, Quaternion.identity);
            var chidori = go.AddComponent<HandChidori>();
            chidori.hand = hand;
            chidori.bodyObject = owner;
            lit[owner] = chidori;
            // Runs the first update at once, so the hand position and eased scale apply in the
            // spawn frame.
            chidori.LateUpdate();
            return chidori;
        }

        /// <summary>
        /// Returns null for a null body, a missing entry, or a ball that has been destroyed but is
        /// still in the map.
        /// </summary>
        public static HandChidori Of(GameObject bodyObject)
            => bodyObject && lit.TryGetValue(bodyObject, out HandChidori chidori) && chidori ? chidori : null;

        /// <summary>Clears the body's hand-held ball, if it has one.</summary>
        public static void PutOut(GameObject bodyObject)
        {
            HandChidori chidori = Of(bodyObject);
            if (chidori) Destroy(chidori.gameObject);
            // The entry is removed even when the ball was already gone, so stale keys do not pile
            // up.
            if (bodyObject) lit.Remove(bodyObject);
        }

        private Transform hand;
        private GameObject bodyObject;
        /// <summary>
        /// size is the target scale factor. shown eases toward it at 4 per second, so going from 0
        /// to 0.7 takes 0.175 s.
        /// </summary>
        private float size = 0.7f;
        private float shown;
        private float arcAt;

        /// <summary>Grow toward the charged size as Gather puts more into it.</summary>
        public void Grow(float charge) => size = 0.7f + 0.5f * charge;

        private void LateUpdate()
        {
            // Without this the ball would stay in the world once its body is destroyed.
            if (!bodyObject) // the body is gone
            {
                Destroy(gameObject);
                return;
            }

            shown = Mathf.MoveTowards(shown, size, Time.deltaTime * 4f);
            if (hand) transform.position = hand.position; // it rides with the hand as it moves
            transform.localScale = Vector3.one * PerfectStaticValues.takeChidoriScale * shown;

            // Arcs run every 0.05 to 0.1 s, from near the centre out to 50% to 100% of the scaled
            // radius. A thinner second arc appears 30% of the time.
            if (Time.time >= arcAt)
            {
                arcAt = Time.time + UnityEngine.Random.Range(0.05f, 0.1f);
                Vector3 from = transform.position;
                float radius = PerfectStaticValues.takeChidoriScale * shown;
                LightningBolt.Create(from + UnityEngine.Random.insideUnitSphere * 0.3f,
                    from + UnityEngine.Random.onUnitSphere * radius * UnityEngine.Random.Range(0.5f, 1f), 0.3f + 0.25f * shown, 0.12f, false, true);
                if (UnityEngine.Random.value < 0.3f)
                    LightningBolt.Create(from, from + UnityEngine.Random.onUnitSphere * radius * 0.7f, 0.12f, 0.1f, false, false);
            }
        }

        private void OnDestroy()
        {
            // Removes the entry only if it still points at this ball, so a newer ball for the same
            // body is kept.
            if (bodyObject && lit.TryGetValue(bodyObject, out HandChidori chidori) && chidori == this) lit.Remove(bodyObject);
        }
    }

    /// <summary>W hold: the blue sphere forms in the hand, swelling while the key stays down.</summary>
    public class PerfectChidoriGather : BaseSkillState, IFormState
    {
        private bool holding;
        private float charge;
        private HandChidori chidori;
        /// <summary>
        /// Set in ModifyNextState when the next state is the rush and read in OnExit, so the ball
        /// survives only that handover.
        /// </summary>
        private bool handedOn;

        public override void ModifyNextState(EntityState nextState)
        {
            base.ModifyNextState(nextState);
            handedOn = nextState is PerfectChidoriRush;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "SusChidoriStart", "Roll.playbackRate", 0.7f, 0.06f);
            StormVoice.SayInTurn(gameObject, SasukeVoiceLines.Chidori, "chidori", true);
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
            // Added on the server on entry and removed in OnExit, whatever state comes next.
            if (NetworkServer.active) characterBody.AddBuff(PerfectContent.chargingBuff);
            chidori = HandChidori.Light(this);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(0.5f);

            // Charge stays at 0 until takeGatherMin, then rises linearly to 1 over 1.2 s. With
            // takeGatherMin at 0.3, a fixedAge of 0.9 gives 0.5.
            charge = Mathf.Clamp01((fixedAge - PerfectStaticValues.takeGatherMin) / 1.2f);
            if (chidori) chidori.Grow(charge);
            // The hold animation replaces the start animation once, at 0.7 s.
            if (!holding && fixedAge >= 0.7f)
            {
                holding = true;
                PlayCrossfade("FullBody, Override", "SusChidoriHold", "Roll.playbackRate", 0.8f, 0.1f);
            }

            if (!isAuthority) return;
            // Claiming the press keeps the held key from restarting the skill.
            if (inputBank && inputBank.skill2.down) inputBank.skill2.hasPressBeenClaimed = true;
            bool released = !IsKeyDownAuthority();
            // The dash starts only after takeGatherMin, either on release or when the hold reaches
            // 1.6 s, whichever comes first.
            if (fixedAge >= PerfectStaticValues.takeGatherMin && (released || fixedAge >= 1.6f))
            {
                outer.SetNextState(new PerfectChidoriRush { charge = charge });
            }
        }

        public override void OnExit()
        {
            if (NetworkServer.active && characterBody.HasBuff(PerfectContent.chargingBuff)) characterBody.RemoveBuff(PerfectContent.chargingBuff);
            // Going anywhere but the dash means the ball was never used.
            if (!handedOn) HandChidori.PutOut(gameObject);
            base.OnExit();
        }

        /// <summary>
        /// Only priority skills or higher can interrupt the gather.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    /// <summary>
    /// Let go: dash at what was aimed at, stopping short of it, or along the aim
    /// when nothing is targeted.  The dash ends on hitting a wall, on covering
    /// its distance, or on timing out, and hands over to the strike.
    /// </summary>
    public class PerfectChidoriRush : BaseSkillState, IFormState
    {
        /// <summary>
        /// Charge handed over by the gather; it sets the fallback distance and the ball's size, and
        /// is synced.
        /// </summary>
        public float charge;

        private Vector3 direction;
        private float distance;
        private float travelled;
        private OverlapAttack attack;
        private Vector3 lastChest;
        private float trailAt;
        /// <summary>
        /// striking stops the state from requesting the next state again on later ticks.
        /// </summary>
        private bool striking; // the strike is committed; do not set it twice
        private bool handedOn;

        public override void ModifyNextState(EntityState nextState)
        {
            base.ModifyNextState(nextState);
            handedOn = nextState is PerfectChidoriStrike;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Target and direction are chosen only on the authority; OnSerialize sends direction
            // and distance to the other instances.
            if (isAuthority)
            {
                Ray ray = GetAimRay();
                HurtBox target = PerfectFx.Aimed(this, ray, PerfectStaticValues.takeSeekRange, PerfectStaticValues.takeSeekAngle);
                Vector3 chest = characterBody.corePosition;
                if (target)
                {
                    Vector3 to = target.transform.position - chest;
                    direction = to.normalized;
                    // The dash stops 3.5 units plus the target's body radius (1 if it has no body)
                    // short of it. A target 20 units away with radius 1.5 gives a distance of 15,
                    // and a close target gives 0.
                    float gap = 3.5f + (target.healthComponent && target.healthComponent.body ? target.healthComponent.body.radius : 1f);
                    distance = Mathf.Max(0f, to.magnitude - gap); // stops short and strikes
                }
                else
                {
                    // Nothing aimed at: run out along the aim.
                    direction = ray.direction.normalized;
                    // With nothing targeted, charge scales the distance between takeRushMin and
                    // takeRushMax.
                    distance = Mathf.Lerp(PerfectStaticValues.takeRushMin, PerfectStaticValues.takeRushMax, charge);
                }
                if (isGrounded && direction.y < 0f) direction = PerfectFx.Level(direction, transform.forward); // no diving into the ground
                if (characterMotor && direction.y > 0.1f) characterMotor.Motor.ForceUnground(0.1f); // or a launch would stick to the ground
                attack = new OverlapAttack
                {
                    damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Secondary),
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    damage = PerfectStaticValues.takeRushDamage * damageStat, // the strike's blast does the big number
                    procCoefficient = 1f,
                    hitEffectPrefab = SasukeAssets.hitSparkEffect,
                    pushAwayForce = 600f,
                    hitBoxGroup = FindHitBoxGroup("PerfectRushGroup"),
                    isCrit = RollCrit(),
                    impactSound = SasukeAssets.bladeLightningHitSound ? SasukeAssets.bladeLightningHitSound.index : NetworkSoundEventIndex.Invalid,
                };
                SasukeDamage.MarkPerfect(attack);
                SasukeDamage.MarkAmaterasu(attack);
                LaunchFlight.Begin(characterBody, true);
            }
            // The body is invincible for the dash; OnExit removes the buff on the server.
            if (NetworkServer.active) characterBody.AddBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility);

            PlayCrossfade("FullBody, Override", "SusChidoriHold", "Roll.playbackRate", 0.8f, 0.05f);

            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            lastChest = PerfectFx.Chest(this);

            // Picks up the gather's ball if it is still lit, otherwise lights a new one, and sizes
            // it to the passed charge.
            HandChidori gripped = HandChidori.Light(this);
            if (gripped) gripped.Grow(charge);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The body faces the dash direction on every instance, not just the authority.
            if (characterDirection) characterDirection.forward = PerfectFx.Level(direction, characterDirection.forward);

            // A lightning segment is drawn every 0.04 s from the last chest position to the
            // current one, so the trail stays unbroken.
            if (fixedAge >= trailAt)
            {
                trailAt = fixedAge + 0.04f;
                Vector3 chest = PerfectFx.Chest(this);
                LightningBolt.Create(lastChest, chest, 1.1f, 0.35f, true, true);
                if (UnityEngine.Random.value < 0.5f)
                    PerfectFx.Spawn(SasukeAssets.entonBurstEffect, chest + UnityEngine.Random.insideUnitSphere, 1.3f, false);
                lastChest = chest;
            }

            // Movement, hits and the end test run only on the authority, and stop once the strike
            // is requested.
            if (!isAuthority || striking) return;
            if (inputBank && inputBank.skill2.down) inputBank.skill2.hasPressBeenClaimed = true; // held key must not start another dash

            // travelled counts the distance the dash should cover, not the distance actually
            // moved.
            float tick = PerfectStaticValues.takeRushSpeed * Time.fixedDeltaTime;
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero; // velocity is the whole of the movement
                characterMotor.velocity = direction * PerfectStaticValues.takeRushSpeed;
            }

            if (attack != null) attack.Fire();
            travelled += tick;

            // A 1.5-radius sweep looks one step plus 1.5 units ahead. A hit while grounded counts
            // only if the surface is steep (normal.y of 0.7 or less) or the dash is heading down.
            bool contact = Physics.SphereCast(characterBody.corePosition, 1.5f, direction, out RaycastHit hit, tick + 1.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && (!characterMotor || !characterMotor.isGrounded || hit.normal.y <= 0.7f || direction.y < -0.05f); // a grounded run along the floor is no contact
            // Ends on contact, on covering distance, or at the expected travel time plus 0.15 s. A
            // distance of 15 at speed 60 times out at 0.4 s, and a distance of 0 ends on the first
            // tick.
            if (contact || travelled >= distance || fixedAge >= distance / PerfectStaticValues.takeRushSpeed + 0.15f)
            {
                striking = true;
                outer.SetNextState(new PerfectChidoriStrike { charge = charge });
            }
        }

        public override void OnExit()
        {
            if (NetworkServer.active && characterBody.HasBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility)) characterBody.RemoveBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility);
            // The body keeps 10% of its dash speed on exit and loses any move input.
            if (isAuthority && characterMotor) { characterMotor.velocity *= 0.1f; characterMotor.moveDirection = Vector3.zero; }
            // Only a dash handed on to the strike keeps the ball in the hand.
            if (!handedOn) HandChidori.PutOut(gameObject);
            base.OnExit();
        }

        /// <summary>
        /// Death priority means no skill can cut the dash short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        /// <summary>
        /// Charge, direction and distance are synced so remote copies face the same way and time
        /// out the same.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(charge);
            writer.Write(direction);
            writer.Write(distance);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charge = reader.ReadSingle();
            direction = reader.ReadVector3();
            distance = reader.ReadSingle();
        }
    }

    /// <summary>
    /// The Chidori's finish: the sphere is put out and detonates as a shocking
    /// blast whose size and damage grow with the charge.
    /// </summary>
    public class PerfectChidoriStrike : BaseSkillState, IFormState
    {
        public float charge;

        /// <summary>
        /// Guards the blast so it goes off once.
        /// </summary>
        private bool struck;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "SusChidoriRelease", "Roll.playbackRate", PerfectStaticValues.takeStrikeDuration, 0.05f);
            StormVoice.Say(gameObject, SasukeVoiceLines.Finisher, 0.35f, false);
            // Gliding downward into it must not carry on
            if (isAuthority && characterMotor) characterMotor.velocity = new Vector3(0f, Mathf.Max(0f, characterMotor.velocity.y), 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The blast goes off at the takeStrikeAt fraction of takeStrikeDuration.
            if (!struck && fixedAge >= PerfectStaticValues.takeStrikeDuration * PerfectStaticValues.takeStrikeAt)
            {
                struck = true;
                Strike();
            }
            if (fixedAge >= PerfectStaticValues.takeStrikeDuration && isAuthority) outer.SetNextStateToMain();
        }

        private void Strike()
        {
            Transform hand = PerfectFx.Anchor(this, "SusanooHandR");
            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            // Without the hand anchor, the blast centres four units ahead of the chest.
            Vector3 at = hand ? hand.position : PerfectFx.Chest(this) + forward * 4f;
            // Charge sets the radius, linearly from takeBlastRadiusMin to takeBlastRadiusMax.
            float radius = Mathf.Lerp(PerfectStaticValues.takeBlastRadiusMin, PerfectStaticValues.takeBlastRadiusMax, charge);

            HandChidori.PutOut(gameObject); // the sphere goes out on the blast

            PerfectFx.Spawn(SasukeAssets.blackChidoriBurstEffect, at, radius * 0.55f);
            PerfectFx.Spawn(SasukeAssets.entonBurstEffect, at, radius * 0.5f);
            // ...and lightning cracking out from the blast
            for (int i = 0; i < 10; i++)
            {
                // Ten bolts are spaced 36 degrees apart in yaw with ±12 degrees of jitter and a
                // pitch of -30 to 45 degrees.
                Vector3 dir = Quaternion.Euler(UnityEngine.Random.Range(-30f, 45f), i * 36f + UnityEngine.Random.Range(-12f, 12f), 0f) * Vector3.forward;
                LightningBolt.Create(at, at + dir * radius * UnityEngine.Random.Range(0.7f, 1.05f), 0.5f + 0.5f * charge, 0.3f, false, true);
            }

            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
            Util.PlaySound(SasukeSounds.arrowBurst, gameObject);
            PerfectFx.Shake(at, 3f + 2f * charge, 0.35f, 60f);
            // Effects, sound and shake play on every instance; the damage is fired only by the
            // authority.
            if (!isAuthority) return;

            var blast = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = at,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damageStat * Mathf.Lerp(PerfectStaticValues.takeBlastDamageMin, PerfectStaticValues.takeBlastDamageMax, charge), // the detonation, not the sweep
                crit = RollCrit(),
                damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Secondary),
                procCoefficient = 1f,
                baseForce = 1500f,
                bonusForce = Vector3.up * 600f,
            };
            SasukeDamage.MarkPerfect(blast);
            SasukeDamage.MarkAmaterasu(blast);
            blast.Fire();
        }

        public override void OnExit()
        {
            // Repeated here in case the state ends before the blast; after the blast, Of returns
            // null and Remove finds no entry.
            HandChidori.PutOut(gameObject); // also when the state ends before the blast
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(charge);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charge = reader.ReadSingle();
        }

        /// <summary>
        /// Any state can cut in only after the blast has fired and 60% of the duration has passed;
        /// before that, only priority skills can interrupt.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => struck && fixedAge >= PerfectStaticValues.takeStrikeDuration * 0.6f ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
    }
}
