/*
 * Implements two skill states, a straight dash and a meteor call, along with the components that
 * carry out the meteor barrage. PerfectRush fixes its direction on the authority at entry and
 * drives the motor at a set speed every tick. Each tick it fires one overlap attack and adds a
 * small blast on every enemy that is newly struck. PerfectMeteorCast plays the casting pose and,
 * on the authority, attaches a PerfectMeteorBarrage to the body; that component outlives the state
 * and fires timed projectiles. PerfectMeteorShot steers and detonates each projectile on the
 * server, and PerfectMeteorGhost spins its visual model. All tuning comes from
 * PerfectStaticValues.
 */
using EntityStates;
using KizunaMod.Survivors.Sasuke.Content;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using SasukeRinneganMod.Forms;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo {
    // Utility. A straight rush along the aim, kept level on the ground, with a bolt on each enemy it passes through.
    public class PerfectRush : BaseSkillState, IFormState {
        /// <summary>
        /// Set only on the authority in OnEnter; other copies receive it through OnDeserialize, so
        /// every client turns the body the same way in FixedUpdate.
        /// </summary>
        private Vector3 direction;
        private OverlapAttack attack;
        /// <summary>
        /// Reused every tick. It is cleared before each Fire, so after the call it holds only that
        /// tick's hits.
        /// </summary>
        private readonly List<HurtBox> struck = new List<HurtBox>();
        /// <summary>
        /// Limits each health component to one bolt per rush, even when several of its hurtboxes
        /// are struck or it is struck on later ticks; HashSet.Add returns false for a repeat.
        /// </summary>
        private readonly HashSet<HealthComponent> bolted = new HashSet<HealthComponent>();
        /// <summary>
        /// Guards the switch from the start clip to the dash clip so that it plays once.
        /// </summary>
        private bool dashing;
        /// <summary>
        /// Start of the next trail segment; it is seeded in OnEnter so the first segment begins
        /// where the rush began.
        /// </summary>
        private Vector3 lastChest;
        /// <summary>
        /// Starts at zero, so the first tick draws a trail segment; after that it holds the
        /// fixedAge at which the next segment is due.
        /// </summary>
        private float trailAt;

        public override void OnEnter() {
            base.OnEnter();
            if (this.isAuthority) {
                this.direction = this.GetAimRay().direction.normalized;
                // Only a downward aim on the ground is flattened; a level or upward aim, or any
                // aim while airborne, is used as it is.
                if (this.isGrounded && this.direction.y < 0f) {
                    this.direction = PerfectFx.Level(this.direction, this.transform.forward);
                }
                // An aim rising by more than 0.1 on its normalized y forces the motor off the
                // ground for 0.1 s, so the upward velocity set in FixedUpdate is not cancelled by
                // ground snapping.
                if (this.characterMotor && this.direction.y > 0.1f) {
                    this.characterMotor.Motor.ForceUnground(0.1f);
                }
                // Built once per rush and fired every tick. Fire reports whether anything was hit
                // on that call, and that report is what triggers the bolts.
                this.attack = new OverlapAttack {
                    damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Utility),
                    attacker = this.gameObject,
                    inflictor = this.gameObject,
                    teamIndex = this.GetTeam(),
                    damage = PerfectStaticValues.rushDamage * this.damageStat,
                    procCoefficient = 1f,
                    hitEffectPrefab = SasukeAssets.hitSparkEffect,
                    pushAwayForce = 900f,
                    hitBoxGroup = this.FindHitBoxGroup("PerfectRushGroup"),
                    isCrit = this.RollCrit(),
                    impactSound = SasukeAssets.bladeLightningHitSound ? SasukeAssets.bladeLightningHitSound.index : NetworkSoundEventIndex.Invalid,
                };
                // Applied before the attack first fires, so every hit it lands carries the mark.
                SasukeDamage.MarkPerfect(this.attack);
                LaunchFlight.Begin(this.characterBody, true);
            }
            // The stance is already raised, so this blends the ready pose straight into the dash — and lands
            // back in it, holding the blade out for the follow-up.
            this.PlayCrossfade("FullBody, Override", "SusDashStart", "Roll.playbackRate", 0.12f, 0.04f);
            // The dash is a lightning step: the flash carries it, then out of it into the follow-through.
            Util.PlaySound(SasukeSounds.chidoriDash, this.gameObject);
            Util.PlaySound(SasukeSounds.bladeCrackle, this.gameObject);
            StormVoice.Say(this.gameObject, SasukeVoiceLines.Grunt, 0.35f, interrupt: false);
            // Seeds the trail start; without it the first segment would run from the zero vector.
            this.lastChest = PerfectFx.Chest(this);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // At 0.1 s the start clip hands over to the dash clip. The dashing flag keeps this
            // from restarting the crossfade every tick after that.
            if (!this.dashing && this.fixedAge >= 0.1f) {
                this.dashing = true;
                this.PlayCrossfade("FullBody, Override", "SusDash", "Roll.playbackRate", 0.5f, 0.06f);
            }
            if (this.characterDirection) {
                // Runs on every client, not only the authority, so remote copies face along the
                // serialized direction.
                this.characterDirection.forward = PerfectFx.Level(this.direction, this.characterDirection.forward);
            }

            // It leaves a fork of lightning behind as it goes.
            if (this.fixedAge >= this.trailAt) {
                // Segments are spaced at least 0.035 s apart, however often FixedUpdate runs.
                this.trailAt = this.fixedAge + 0.035f;
                Vector3 chest = PerfectFx.Chest(this);
                // A squared distance of 0.25 means 0.5 units. Shorter moves draw nothing, but
                // lastChest is still updated below, so a slow stretch never builds up into one
                // long bolt.
                if ((chest - this.lastChest).sqrMagnitude > 0.25f) {
                    // The main bolt's last flag is set about 60% of the time. About 35% of
                    // segments also get a thin extra bolt, with both ends jittered within 1.5
                    // units.
                    LightningBolt.Create(this.lastChest, chest, 0.9f, 0.45f, true, UnityEngine.Random.value < 0.6f);
                    if (UnityEngine.Random.value < 0.35f) {
                        LightningBolt.Create(this.lastChest + UnityEngine.Random.insideUnitSphere * 1.5f,
                                             chest + UnityEngine.Random.insideUnitSphere * 1.5f, 0.3f, 0.3f, true, false);
                    }
                }
                this.lastChest = chest;
            }

            // Movement, damage and ending the state happen only on the authority; the lines above
            // are visual and run everywhere.
            if (!this.isAuthority) {
                return;
            }
            if (this.characterMotor) {
                this.characterMotor.moveDirection = Vector3.zero;
                // Velocity is overwritten every tick, which overrides input and gravity. At 70
                // units/s over the 0.4 s rushDuration, the rush covers 28 units, the same figure
                // as rushDistance.
                this.characterMotor.velocity = this.direction * 70f;
            }
            this.struck.Clear();
            // If attack is still null here (OnEnter did not build it), no attack is fired and no
            // bolts are spawned.
            if (this.attack != null && this.attack.Fire(this.struck)) {
                this.Bolts();
            }
            // Ends on the 0.4 s rushDuration, whatever distance was actually covered.
            if (this.fixedAge >= PerfectStaticValues.rushDuration) {
                this.outer.SetNextStateToMain();
            }
        }

        // A bolt on whoever it connects with.
        private void Bolts() {
            // Skips destroyed hurtboxes, hurtboxes with no health component or no body, and any
            // target already bolted during this rush.
            foreach (HurtBox box in this.struck) {
                if (!box || !box.healthComponent || !box.healthComponent.body || !this.bolted.Add(box.healthComponent)) {
                    continue;
                }
                Vector3 at = box.healthComponent.body.corePosition;
                PerfectFx.Spawn(SasukeAssets.chidoriBurstEffect, at, 2.2f, true);
                // A 2.5-unit blast at the victim's core with no falloff, rushBoltDamage (1×)
                // damage stat, and proc 0.5. It pushes nothing and reuses the rush's crit roll, so
                // bolts crit exactly when the rush does. Its radius can catch other enemies
                // standing next to the one struck.
                BlastAttack blast = new BlastAttack {
                    attacker = this.gameObject,
                    inflictor = this.gameObject,
                    teamIndex = this.GetTeam(),
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    position = at,
                    radius = 2.5f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = this.damageStat * PerfectStaticValues.rushBoltDamage,
                    crit = this.attack.isCrit,
                    damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility),
                    procCoefficient = 0.5f,
                    baseForce = 0f,
                };
                // Marked like the rush itself, before firing.
                SasukeDamage.MarkPerfect(blast);
                blast.Fire();
            }
        }

        public override void OnExit() {
            if (this.isAuthority && this.characterMotor) {
                // Keeps 35% of the current velocity on the way out; from the dash speed of 70 that
                // leaves 24.5, so the body glides out instead of stopping dead.
                this.characterMotor.velocity *= 0.35f;
                this.characterMotor.moveDirection = Vector3.zero;
            }
            // Blends back out instead of snapping to normal, holding the stance for the follow-up.
            this.PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            // For the first 0.3 s of the 0.4 s rush, only PrioritySkill or higher can interrupt
            // it; after that, anything can.
            return this.fixedAge >= 0.3f ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            // Sends the direction chosen in OnEnter so non-authority copies have something to face
            // along.
            writer.Write(this.direction);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            // Read in the same order it was written in OnSerialize.
            this.direction = reader.ReadVector3();
        }
    }

    // The meteor call: the casting pose, a few words, and the arms spread while the barrage starts.
    public class PerfectMeteorCast : BaseSkillState, IFormState {
        /// <summary>
        /// Guards the one-time switch to the spread pose.
        /// </summary>
        private bool spread;

        public override void OnEnter() {
            base.OnEnter();
            this.PlayCrossfade("FullBody, Override", "SusCast", "Roll.playbackRate", 0.25f, 0.05f);
            // Faces the aim while casting.
            this.StartAimMode(1.2f, false);
            StormVoice.Say(this.gameObject, SasukeVoiceLines.ChibakuTensei, 1f, interrupt: true);
            Util.PlaySound(SasukeSounds.chibakuCast, this.gameObject);
            RinneganEye.Flare(this.gameObject, 0.8f);
            if (this.isAuthority) {
                // The barrage is a component on the body, not part of this state. It keeps firing
                // after the state ends at 0.9 s, until its ninth meteor at 4.3 s.
                PerfectMeteorBarrage.Begin(this.characterBody, this.inputBank);
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // At 0.25 s the cast pose gives way to the spread pose, once.
            if (!this.spread && this.fixedAge >= 0.25f) {
                this.spread = true;
                this.PlayCrossfade("FullBody, Override", "SusSpread", "Roll.playbackRate", 0.6f, 0.1f);
            }
            // Only the authority ends the state, at meteorCast (0.9 s).
            if (this.fixedAge >= PerfectStaticValues.meteorCast && this.isAuthority) {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit() {
            // Blends back out instead of snapping to normal.
            this.PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            // Uninterruptible by anything below PrioritySkill until 0.54 s, which is 60% of the
            // 0.9 s cast.
            return this.fixedAge >= 0.54f ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }
    }

    // Added to the caster, it drops the meteors one at a time, each from above and behind the point that
    // was aimed at, and each sent at an enemy near that point.
    public class PerfectMeteorBarrage : MonoBehaviour {
        /// <summary>
        /// The caster; its alive state decides whether the barrage continues.
        /// </summary>
        private CharacterBody body;
        /// <summary>
        /// May be null, in which case Fire aims along the body's forward from its core.
        /// </summary>
        private InputBankTest input;
        /// <summary>
        /// Seconds since this component was added, accumulated on fixed steps.
        /// </summary>
        private float age;
        /// <summary>
        /// Meteors launched so far. It also counts launches skipped because the projectile prefab
        /// was missing, so the schedule still ends.
        /// </summary>
        private int fired;
        /// <summary>
        /// Meteors already sent at each enemy, used by Pick to spread rocks across equal-tier
        /// targets.
        /// </summary>
        private readonly Dictionary<HealthComponent, int> sent = new Dictionary<HealthComponent, int>();

        /// <summary>
        /// Every call adds a new component, so a second cast while one is running gives two
        /// independent barrages. A missing body adds nothing.
        /// </summary>
        public static void Begin(CharacterBody body, InputBankTest input) {
            if (!body) {
                return;
            }
            PerfectMeteorBarrage barrage = body.gameObject.AddComponent<PerfectMeteorBarrage>();
            barrage.body = body;
            barrage.input = input;
        }

        private void FixedUpdate() {
            // A destroyed or dead caster removes the component, and any meteors not yet launched
            // are dropped.
            if (!this.body || !this.body.healthComponent || !this.body.healthComponent.alive) {
                UnityEngine.Object.Destroy(this);
                return;
            }
            this.age += Time.fixedDeltaTime;
            // Meteor k (counting from 0) is due at 0.3 + 0.5·k s, so the first falls at 0.3 s and
            // the ninth at 4.3 s. The loop lets a long frame launch several overdue meteors in one
            // tick.
            while (this.fired < PerfectStaticValues.meteorCount
                   && this.age >= PerfectStaticValues.meteorFirstAt + this.fired * PerfectStaticValues.meteorInterval) {
                this.fired++;
                this.Fire();
            }
            // Removes itself once all nine have been counted.
            if (this.fired >= PerfectStaticValues.meteorCount) {
                UnityEngine.Object.Destroy(this);
            }
        }

        private void Fire() {
            // With no prefab nothing is launched, but the caller has already counted this meteor.
            if (!PerfectContent.meteorProjectile) {
                return;
            }
            // The aim is read fresh for each meteor, so sweeping the crosshair during the barrage
            // moves where the following rocks land.
            Ray aim = this.input ? this.input.GetAimRay() : new Ray(this.body.corePosition, this.body.transform.forward);

            // The ground the aim crosses, or where it's given out — an enemy under the crosshair wins over
            // straight down, so a meteor is over the head that was aimed at rather than the patch of grass
            // behind it. Everything after that comes off this one point.
            Vector3 hit = PerfectFx.WorldPoint(aim, PerfectStaticValues.meteorReach);
            HurtBox under = this.Under(aim);
            // The enemy under the crosshair is used only if it is no more than 2 units farther
            // than the world point. For example, with ground at 30 units, an enemy at 31 wins,
            // while one at 40 is ignored.
            if (under && Vector3.Distance(aim.origin, under.transform.position) < Vector3.Distance(aim.origin, hit) + 2f) {
                // Uses the enemy's feet when it has a body, otherwise the hurtbox's own position.
                hit = under.healthComponent && under.healthComponent.body
                    ? under.healthComponent.body.footPosition
                    : under.transform.position;
            } else {
                hit = PerfectFx.Ground(hit);
            }

            HurtBox victim = this.Pick(hit);
            // If no enemy lies within meteorZone of the mark, the rock is aimed at the mark
            // itself.
            Vector3 aimed = victim ? victim.transform.position : hit;

            // Behind and high above the mark, shifted a little to either side.
            Vector3 forward = PerfectFx.Level(aim.direction, this.body.transform.forward);
            // Cross(up, forward) is horizontal and perpendicular to forward, and it is scaled by a
            // random ±8.
            Vector3 side = Vector3.Cross(Vector3.up, forward) * UnityEngine.Random.Range(-8f, 8f);
            Vector3 spawn = aimed - forward * PerfectStaticValues.meteorBack + side
                + Vector3.up * PerfectStaticValues.meteorHeight;

            if (victim && victim.healthComponent) {
                // A missing entry reads as 0, so the first rock on a target records 1. The count
                // is taken before firing so the next Pick already sees it.
                this.sent.TryGetValue(victim.healthComponent, out int n);
                this.sent[victim.healthComponent] = n + 1;
            }

            ProjectileManager.instance.FireProjectile(new FireProjectileInfo {
                projectilePrefab = PerfectContent.meteorProjectile,
                position = spawn,
                rotation = Util.QuaternionSafeLookRotation(aimed - spawn),
                owner = this.body.gameObject,
                damage = this.body.damage * PerfectStaticValues.meteorDamage,
                force = PerfectStaticValues.meteorRadius,
                crit = this.body.RollCrit(),
                target = victim ? victim.gameObject : null,
                speedOverride = PerfectStaticValues.meteorSpeed,
                useSpeedOverride = true,
            });

            // Played again for every meteor, on the caster.
            Util.PlaySound(SasukeSounds.chibakuCast, this.body.gameObject);
        }

        /// <summary>
        /// Finds the alive enemy closest in angle to the aim, within 8°, within 120 units and in
        /// line of sight, leaving out the caster. Returns null if there is none.
        /// </summary>
        private HurtBox Under(Ray aim) {
            BullseyeSearch search = new BullseyeSearch {
                teamMaskFilter = TeamMask.GetEnemyTeams(this.body.teamComponent ? this.body.teamComponent.teamIndex : TeamIndex.Player),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                maxDistanceFilter = PerfectStaticValues.meteorReach,
                maxAngleFilter = 8f,
                sortMode = BullseyeSearch.SortMode.Angle,
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(this.body.gameObject);
            return search.GetResults().FirstOrDefault(delegate (HurtBox box) {
                return box && box.healthComponent && box.healthComponent.alive;
            });
        }

        // The mark for this rock: an enemy within reach of the point — bosses and champions first, then
        // elites, then whichever the fewest rocks are already on, then the closest.
        private HurtBox Pick(Vector3 point) {
            // The same Player fallback as in Under applies when the caster has no team component.
            TeamIndex team = this.body.teamComponent ? this.body.teamComponent.teamIndex : TeamIndex.Player;
            HurtBox best = null;
            int bestTier = -1;
            int bestLoad = int.MaxValue;
            float bestRange = float.MaxValue;

            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList) {
                // Skips the caster, dead bodies, bodies with no main hurtbox and bodies with no
                // team.
                if (!other || other == this.body || !other.healthComponent || !other.healthComponent.alive
                    || !other.mainHurtBox || !other.teamComponent)
                    continue;
                // Leaves out same-team bodies and any that the friendly-fire check would not let a
                // direct hit reach.
                if (!FriendlyFireManager.ShouldDirectHitProceed(other.healthComponent, team)
                    || other.teamComponent.teamIndex == team)
                    continue;

                // Measured to the core minus the body's radius, so a large body counts as closer.
                // A boss with radius 5 whose core is 24 units away counts as 19, which is inside
                // the 20-unit zone.
                float range = Vector3.Distance(point, other.corePosition) - other.radius;
                if (range > PerfectStaticValues.meteorZone) {
                    continue;
                }

                // Tier 2 for bosses and champions, 1 for elites, 0 otherwise.
                int tier = other.isBoss || other.isChampion ? 2 : other.isElite ? 1 : 0;
                if (!this.sent.TryGetValue(other.healthComponent, out int load)) {
                    load = 0;
                }
                // Compares tier, then rocks already sent, then range, in that order. A boss 15
                // units away that already has 2 rocks still beats a plain enemy 1 unit away with
                // none.
                if (tier > bestTier || (tier == bestTier && (load < bestLoad || (load == bestLoad && range < bestRange)))) {
                    best = other.mainHurtBox;
                    bestTier = tier;
                    bestLoad = load;
                    bestRange = range;
                }
            }
            // Null when no enemy lies within meteorZone of the point.
            return best;
        }
    }

    // The falling rock: steered at its mark while it falls, and bursting on reaching it, on the ground,
    // on an enemy it passes close to, or after a few seconds.
    [RequireComponent(typeof(ProjectileController))]
    public class PerfectMeteorShot : MonoBehaviour, IProjectileImpactBehavior {
        /// <summary>
        /// Supplies the owner and team filter used for blast ownership and for team checks.
        /// </summary>
        private ProjectileController controller;
        /// <summary>
        /// Carries the damage, crit and force set at launch; Burst reads all three.
        /// </summary>
        private ProjectileDamage projectileDamage;
        /// <summary>
        /// Optional; without it the rock never steers or bursts on reaching a target.
        /// </summary>
        private ProjectileTargetComponent targeting;
        private float age;
        /// <summary>
        /// Set by Burst; it stops a second burst from FixedUpdate or from an impact in the same
        /// frame.
        /// </summary>
        private bool burst;

        private void Awake() {
            this.controller = this.GetComponent<ProjectileController>();
            this.projectileDamage = this.GetComponent<ProjectileDamage>();
            this.targeting = this.GetComponent<ProjectileTargetComponent>();
        }

        private void FixedUpdate() {
            // Steering, detection and detonation happen only on the server.
            if (!NetworkServer.active || this.burst) {
                return;
            }
            this.age += Time.fixedDeltaTime;
            Transform target = this.targeting ? this.targeting.target : null;
            if (target) {
                Vector3 toTarget = target.position - this.transform.position;
                // Within 2.5 units of its mark, it bursts at the mark's position rather than its
                // own.
                if (toTarget.magnitude <= 2.5f) {
                    this.Burst(target.position);
                    return;
                }
                // Turns at most meteorTurn (220) × fixedDeltaTime degrees per tick toward the
                // mark.
                this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation,
                    Util.QuaternionSafeLookRotation(toTarget), PerfectStaticValues.meteorTurn * Time.fixedDeltaTime);
            }
            // Looks one tick of travel ahead (70 × fixedDeltaTime) plus 1 unit against world
            // geometry, so terrain triggers a burst before the rock can pass through it.
            if (Physics.Raycast(this.transform.position, this.transform.forward, out RaycastHit hit,
                    PerfectStaticValues.meteorSpeed * Time.fixedDeltaTime + 1f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
                this.Burst(hit.point);
                return;
            }
            // Bursts at its own position if any valid hurtbox comes within 2.88 units, or once 4 s
            // have passed.
            if (this.TouchesEnemy() || this.age >= 4f) {
                this.Burst(this.transform.position);
            }
        }

        private bool TouchesEnemy() {
            // With no team filter the team is None.
            TeamIndex team = this.controller.teamFilter ? this.controller.teamFilter.teamIndex : TeamIndex.None;
            // Trigger colliders are included so hurtboxes set up as triggers are found.
            foreach (Collider collider in Physics.OverlapSphere(this.transform.position, 2.88f, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide)) {
                HurtBox box = collider.GetComponent<HurtBox>();
                if (!box || !box.healthComponent || !box.healthComponent.alive) {
                    continue;
                }
                // The owner's own hurtboxes never set it off.
                if (this.controller.owner && box.healthComponent.gameObject == this.controller.owner) {
                    continue;
                }
                // Any one hurtbox that passes the friendly-fire check for this team is enough to
                // return true.
                if (FriendlyFireManager.ShouldDirectHitProceed(box.healthComponent, team)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called by the projectile system on contact. Contact with a same-team body is ignored;
        /// anything else, including the world, bursts at the estimated impact point.
        /// </summary>
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo) {
            if (!NetworkServer.active || this.burst) {
                return;
            }
            HurtBox box = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            if (box && box.healthComponent && this.controller.teamFilter && box.healthComponent.body
                && box.healthComponent.body.teamComponent
                && box.healthComponent.body.teamComponent.teamIndex == this.controller.teamFilter.teamIndex) {
                return;
            }
            this.Burst(impactInfo.estimatedPointOfImpact);
        }

        private void Burst(Vector3 point) {
            this.burst = true;
            // The force carried from launch becomes the radius, with a floor of 4; with
            // meteorRadius 11 the radius is 11.
            float radius = Mathf.Max(4f, this.projectileDamage.force);
            // A full-strength blast across the whole radius, with no falloff and proc 1. It pushes
            // with a base force of 1200 plus 600 straight up.
            BlastAttack blast = new BlastAttack {
                attacker = this.controller.owner,
                inflictor = this.gameObject,
                teamIndex = this.controller.teamFilter ? this.controller.teamFilter.teamIndex : TeamIndex.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = this.projectileDamage.damage,
                crit = this.projectileDamage.crit,
                damageType = this.projectileDamage.damageType,
                damageColorIndex = this.projectileDamage.damageColorIndex,
                procCoefficient = 1f,
                baseForce = 1200f,
                bonusForce = Vector3.up * 600f,
            };
            SasukeDamage.MarkPerfect(blast);
            blast.Fire();
            // Uses the dedicated crash effect if it exists, otherwise the fallback. With radius 11
            // the effects are scaled 5.5 and 4.4.
            PerfectFx.Spawn(PerfectContent.meteorCrashEffect ? PerfectContent.meteorCrashEffect : SasukeAssets.chibakuCrushEffect,
                            point, radius * 0.5f, true);
            PerfectFx.Spawn(SasukeAssets.susanooImpactEffect, point + Vector3.up * 0.5f, radius * 0.4f, true);
            // Removes the whole projectile object, not only this component.
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }

    // The falling rock's look: the rock model, spinning as it goes, with a trail behind it.
    public class PerfectMeteorGhost : MonoBehaviour {
        private Transform rock;
        /// <summary>
        /// Degrees per second about local x and y; z stays 0.
        /// </summary>
        private Vector3 spin;

        private void Start() {
            // Each rock gets its own random spin: 40–90 °/s about x and 20–60 °/s about y.
            this.spin = new Vector3(
                UnityEngine.Random.Range(40f, 90f),
                UnityEngine.Random.Range(20f, 60f),
                0f);
            if (SasukeAssets.chibakuPrefab) {
                // The model is parented to the ghost with a random starting rotation. Only its
                // child named Rock is scaled, to 6.4.
                GameObject model = Instantiate(SasukeAssets.chibakuPrefab, this.transform);
                model.transform.localPosition = Vector3.zero;
                model.transform.localRotation = UnityEngine.Random.rotation;
                Transform body = model.transform.Find("Rock");
                if (body) {
                    body.localScale = Vector3.one * PerfectStaticValues.meteorSize;
                }
                this.rock = model.transform;
            }
            if (SasukeAssets.meteorTrailPrefab) {
                GameObject trail = Instantiate(SasukeAssets.meteorTrailPrefab, this.transform);
                trail.transform.localPosition = Vector3.zero;
                // The trail is scaled to a third of meteorSize, 6.4 / 3 ≈ 2.13.
                trail.transform.localScale = Vector3.one * (PerfectStaticValues.meteorSize / 3f);
            }
        }

        private void Update() {
            if (this.rock) {
                // Spins per rendered frame using deltaTime, so the spin speed does not depend on
                // the fixed step.
                this.rock.Rotate(this.spin * Time.deltaTime, Space.Self);
            }
        }
    }
}
