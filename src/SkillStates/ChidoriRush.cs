/*
 * A dash attack that runs until it reaches a boss, hits a wall or covers its distance, and then
 * ends in a blast. On enter, the authority picks the direction and distance and builds one overlap
 * attack; in enton mode it may first teleport beside a body under the crosshair. Each FixedUpdate
 * on the authority sets the velocity to 54 and fires the overlap. It then checks, in order, for a
 * boss ahead, for world contact and for the time limit, and the first one found calls Burst. The
 * burst flag is state that the whole class reads. Once it is set, FixedUpdate only counts down to
 * the exit, invincibility is removed, and any interrupt is allowed. Non-authority copies only run
 * the visuals, timing their end from the serialized distance.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Audio;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
    public class ChidoriRush : BaseSkillState, IChidoriState
    {
        /// <summary>
        /// Used twice: as the upward direction.y above which the motor is forced off the ground,
        /// and as the time passed to ForceUnground.
        /// </summary>
        private const float liftOff = 0.1f;
        /// <summary>
        /// Seconds between afterimages, about 14 per second while dashing.
        /// </summary>
        private const float afterimageInterval = 0.07f;

        /// <summary>
        /// Set by the creator of this state and serialized. Enton gives a longer dash (28 against
        /// 22), more damage, a 7 rather than 4 burst radius, and the step-to-target.
        /// </summary>
        public bool enton;
        private Vector3 direction;
        private float distance;
        private bool stepped;
        private Vector3 steppedFrom;
        private bool burst;
        private float burstAge;
        private float nextAfterimage;
        private OverlapAttack attack;
        private GameObject trail;

        /// <summary>
        /// Matches the speed of 54 set in FixedUpdate, so the dash lasts 22/54 ≈ 0.41 s, or 28/54 ≈
        /// 0.52 s with enton, unless StepTo changed the distance.
        /// </summary>
        private float dashDuration { get { return distance / 54f; } }
        /// <summary>
        /// Damage coefficients are multiplied by damageStat. A boss hit in Burst pays through plus
        /// burst, for example 3 + 2.5 = 5.5 without enton.
        /// </summary>
        private float throughDamage { get { return enton ? 4f : 3f; } }
        private float burstDamage { get { return enton ? 5f : 2.5f; } }
        private float burstRadius { get { return enton ? 7f : 4f; } }
        private GameObject burstEffect { get { return enton ? SasukeAssets.entonBurstEffect : SasukeAssets.blackChidoriBurstEffect; } }

        public override void OnEnter()
        {
            base.OnEnter();

            // Lights the effect only when none is lit; BurstVisuals or OnExit clears it again.
            if (!SasukeCast.Get(gameObject).lightning)
                SasukeCast.Get(gameObject).Light(GetModelChildLocator(), enton ? SasukeAssets.entonChidoriPrefab : SasukeAssets.blackChidoriPrefab, "ChidoriPoint");

            // Only the authority chooses the direction, the distance and the step; other copies
            // receive them through OnDeserialize.
            if (isAuthority)
            {
                Ray aim = GetAimRay();
                direction = aim.direction.normalized;
                distance = enton ? 28f : 22f;

                CharacterBody target = enton ? Targets.UnderCrosshair(gameObject, GetTeam(), aim, 50f, 12f) : null;
                if (target)
                    StepTo(target);
                else if (isGrounded && direction.y < 0f)
                    direction = Level(direction);

                attack = new OverlapAttack();
                attack.damageType = DamageTypeCombo.GenericSecondary | DamageType.Stun1s;
                attack.attacker = gameObject;
                attack.inflictor = gameObject;
                attack.teamIndex = GetTeam();
                attack.damage = throughDamage * damageStat;
                attack.procCoefficient = 1f;
                attack.hitEffectPrefab = SasukeAssets.hitSparkEffect;
                attack.pushAwayForce = 300f;
                attack.hitBoxGroup = FindHitBoxGroup("ChidoriGroup");
                // Crit is rolled once for the whole dash; Burst rolls its own.
                attack.isCrit = RollCrit();
                attack.impactSound = SasukeAssets.bladeLightningHitSound ? SasukeAssets.bladeLightningHitSound.index : NetworkSoundEventIndex.Invalid;
                // A single OverlapAttack instance is reused for every tick, so RoR2 strikes each
                // enemy only once per dash.
                SasukeDamage.MarkCurrent(attack);
                if (enton) SasukeDamage.MarkAmaterasu(attack);

                if (characterMotor && direction.y > liftOff) characterMotor.Motor.ForceUnground(liftOff);
                LaunchFlight.Begin(characterBody, true);
            }

            // Server only. Both BurstVisuals and OnExit remove the buff, and each guards with
            // HasBuff, so it comes off once.
            if (NetworkServer.active) characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);

            // True on the authority via StepTo and on other copies via OnDeserialize, so each copy
            // shows the swap at steppedFrom.
            if (stepped)
            {
                Util.PlaySound(SasukeSounds.swap, gameObject);
                RinneganEye.Flare(gameObject, 0.5f);
                Afterimage.SpawnAt(gameObject, steppedFrom, new Color(0.7f, 0.45f, 1f), new Color(0.08f, 0.03f, 0.16f, 0.4f), 0.35f);
            }

            PlayCrossfade("FullBody, Override", "ChidoriDash", 0.05f);
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            StormVoice.Say(gameObject, enton ? SasukeVoiceLines.ChidoriSpear : SasukeVoiceLines.Chidori, 1f, true);
            // The tilt is reset to 0 in BurstVisuals and OnExit.
            ModelTilt.Set(gameObject, ModelTilt.PitchOf(direction));

            Transform chest = FindModelChild("Chest");
            if (chest && SasukeAssets.blackDashTrailPrefab)
            {
                trail = Object.Instantiate(SasukeAssets.blackDashTrailPrefab, chest);
                trail.transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Drops the vertical part and renormalizes, so (0.6, -0.8, 0) becomes (1, 0, 0). A nearly
        /// vertical input has nothing left after this, so it falls back to the character's forward.
        /// </summary>
        private Vector3 Level(Vector3 way)
        {
            way.y = 0f;
            return way.sqrMagnitude > 0.001f ? way.normalized : (characterDirection ? characterDirection.forward : transform.forward);
        }

        /// <summary>
        /// Teleports only when the core-to-core gap exceeds radius + 5. The new spot lies radius +
        /// 4 short of the target's core on the line back to the caster, with the foot-to-core
        /// offset subtracted so the feet are placed correctly. The dash then runs the gap plus
        /// radius + 2, which carries it through the target. Example: radius 1 and gap 20 give
        /// offset 5, and if the fitted spot keeps that gap, distance = 5 + 1 + 2 = 8.
        /// </summary>
        private void StepTo(CharacterBody target)
        {
            Vector3 me = characterBody.footPosition;
            Vector3 footToCore = characterBody.corePosition - me;
            Vector3 gap = target.corePosition - characterBody.corePosition;
            float offset = target.radius + 4f;
            if (gap.magnitude > offset + 1f)
            {
                steppedFrom = me;
                me = Placement.Fit(characterBody, target.corePosition - gap.normalized * offset - footToCore, target.corePosition);
                TeleportHelper.TeleportBody(characterBody, me);
                stepped = true;
                // Recomputed from the fitted position, since Placement.Fit may differ from the
                // requested spot.
                gap = target.corePosition - (me + footToCore);

                if (SasukeAssets.swapEffect)
                {
                    EffectManager.SpawnEffect(SasukeAssets.swapEffect, new EffectData { origin = steppedFrom + Vector3.up, scale = 1f }, true);
                    EffectManager.SpawnEffect(SasukeAssets.swapEffect, new EffectData { origin = me + Vector3.up, scale = 1f }, true);
                }
            }
            // When already at the target's core, the OnEnter direction and distance are kept.
            if (gap.sqrMagnitude < 0.01f) return;
            distance = gap.magnitude + target.radius + 2f;
            direction = gap.normalized;

            // The ray starts 0.3 above the feet and reaches 0.5 below them, so only a caster
            // standing on ground levels a downward step-dash.
            if (direction.y < 0f && Physics.Raycast(me + Vector3.up * 0.3f, Vector3.down, 0.8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                direction = Level(direction);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!burst) ChidoriHold.Claim(this);

            // After the burst there is no movement or damage. The authority exits at 0.35 s, or
            // from 0.12 s on if a cancel is requested.
            if (burst)
            {
                burstAge += Time.fixedDeltaTime;
                if (isAuthority && (burstAge >= 0.35f || (burstAge >= 0.12f && SkillCancel.Requested(skillLocator, inputBank, true))))
                    outer.SetNextStateToMain();
                return;
            }

            if (characterDirection)
            {
                Vector3 facing = direction;
                facing.y = 0f;
                // A nearly vertical dash leaves the facing unchanged rather than normalizing a
                // near-zero vector.
                if (facing.sqrMagnitude > 0.01f) characterDirection.forward = facing.normalized;
            }

            if (fixedAge >= nextAfterimage)
            {
                nextAfterimage = fixedAge + afterimageInterval;
                Afterimage.Spawn(gameObject, new Color(0.8f, 0.78f, 1f), new Color(0.02f, 0.01f, 0.04f, 0.6f), 0.3f);
            }

            // Non-authority copies never detect walls or bosses; they switch to the end visuals
            // only at the time limit.
            if (!isAuthority)
            {
                if (fixedAge >= dashDuration) BurstVisuals();
                return;
            }

            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Set every tick, which overrides gravity and input for the length of the dash.
                characterMotor.velocity = direction * 54f;
            }

            attack?.Fire();

            // The boss check runs before the wall check, so a boss in front of a wall takes the
            // combined damage at its core. The time-limit burst lands 1 unit ahead of the core.
            if (BossAhead(out Vector3 through))
            {
                Burst(through, true);
                return;
            }

            if (TouchesWorld(out Vector3 impact))
            {
                Burst(impact);
                return;
            }

            if (fixedAge >= dashDuration) Burst(characterBody.corePosition + direction);
        }

        private bool BossAhead(out Vector3 point)
        {
            // Probes a sphere of radius 2 at where the core will be one tick ahead. Only living
            // bosses or champions that friendly-fire rules allow to be hit count.
            Vector3 reach = characterBody.corePosition + direction * (54f * Time.fixedDeltaTime);
            TeamIndex team = GetTeam();
            foreach (Collider hit in Physics.OverlapSphere(reach, 2f, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox box = hit.GetComponent<HurtBox>();
                HealthComponent health = box ? box.healthComponent : null;
                if (!health || !health.alive || !health.body) continue;
                if ((health.body.isBoss || health.body.isChampion) && FriendlyFireManager.ShouldDirectHitProceed(health, team))
                {
                    point = health.body.corePosition;
                    return true;
                }
            }
            point = default;
            return false;
        }

        private bool TouchesWorld(out Vector3 point)
        {
            float reach = 54f * Time.fixedDeltaTime + 0.5f;
            // The sweep covers one tick of travel plus 0.5. While grounded, a floor-like hit
            // (normal.y > 0.7) is ignored unless the dash heads down steeper than -0.05, so walls
            // stop a ground dash but the floor under it does not.
            if (Physics.SphereCast(characterBody.corePosition, 0.5f, direction, out RaycastHit hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && (!characterMotor || !characterMotor.isGrounded || hit.normal.y <= 0.7f || direction.y < -0.05f))
            {
                point = hit.point;
                return true;
            }
            point = default;
            return false;
        }

        private void Burst(Vector3 position, bool onBoss = false)
        {
            // Keeps 10% of the dash speed so the character does not stop dead.
            if (characterMotor) characterMotor.velocity *= 0.1f;
            var damageType = DamageTypeCombo.GenericSecondary | DamageType.Stun1s;
            var burst = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = position,
                radius = burstRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = (onBoss ? throughDamage + burstDamage : burstDamage) * damageStat,
                baseForce = 600f,
                bonusForce = Vector3.up * 300f,
                crit = RollCrit(),
                damageType = damageType,
                procCoefficient = 1f
            };
            SasukeDamage.MarkCurrent(burst);
            if (enton) SasukeDamage.MarkAmaterasu(burst);
            burst.Fire();

            if (burstEffect)
                EffectManager.SpawnEffect(burstEffect, new EffectData { origin = position, scale = burstRadius }, true);
            // Shake reaches three times the burst radius, 12 or 21.
            ShakeEmitter.CreateSimpleShakeEmitter(position, new Wave { amplitude = enton ? 3f : 2f, frequency = 25f, cycleOffset = 0f }, 0.25f, burstRadius * 3f, true);

            BurstVisuals();
        }

        /// <summary>
        /// Runs once per state: from Burst on the authority, or from the time limit on other
        /// copies. Setting burst switches FixedUpdate to the countdown and lowers the interrupt
        /// priority.
        /// </summary>
        private void BurstVisuals()
        {
            if (burst) return;
            burst = true;

            PlayCrossfade("FullBody, Override", "ChidoriEnd", "Roll.playbackRate", 0.7f, 0.04f);

            SasukeCast cast = GetComponent<SasukeCast>();
            if (cast) cast.Clear();
            ModelTilt.Set(gameObject, 0f);

            ReleaseTrail();

            if (NetworkServer.active && characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
        }

        /// <summary>
        /// Detaches the trail in world space and stops it emitting. It is destroyed after its own
        /// trail time plus 0.1 so existing segments can fade; clearing the field makes later calls
        /// do nothing.
        /// </summary>
        private void ReleaseTrail()
        {
            if (!trail) return;

            trail.transform.SetParent(null, true);
            TrailRenderer trailRenderer = trail.GetComponent<TrailRenderer>();
            if (trailRenderer) trailRenderer.emitting = false;
            Object.Destroy(trail, trailRenderer ? trailRenderer.time + 0.1f : 0.5f);
            trail = null;
        }

        public override void OnExit()
        {
            // Only when interrupted before the burst; this repeats the reset that BurstVisuals
            // would have done.
            if (!burst)
            {
                PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
                SasukeCast cast = GetComponent<SasukeCast>();
                if (cast) cast.Clear();
            }
            if (characterMotor && isAuthority) characterMotor.moveDirection = Vector3.zero;
            if (NetworkServer.active && characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            ModelTilt.Set(gameObject, 0f);
            ReleaseTrail();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the burst, only Death-priority states can interrupt.
            return burst ? InterruptPriority.Any : InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The write order must match the read order in OnDeserialize exactly.
            writer.Write(direction);
            writer.Write(enton);
            writer.Write(distance);
            writer.Write(stepped);
            writer.Write(steppedFrom);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
            enton = reader.ReadBoolean();
            distance = reader.ReadSingle();
            stepped = reader.ReadBoolean();
            steppedFrom = reader.ReadVector3();
        }
    }
}
