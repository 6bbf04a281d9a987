/*
 * A short teleport skill with three kinds, chosen on the authority. It swaps places with a movable
 * enemy under the crosshair, lands beside an enemy it can't move, or blinks toward the aim point.
 * Decide moves the caster and records the kind, the target id and three positions. OnSerialize
 * carries these to other copies, so ServerSide can move a swapped enemy to the caster's starting
 * spot and schedule the blast. Swap and Beside fire one stunning blast at the discharge point a
 * moment later, from FixedUpdate or from OnExit if the state leaves first. Blink keeps a
 * horizontal glide until the state ends.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
	public class Amenotejikara : BaseSkillState
	{
		/// <summary>
		/// Sent as a single byte, so the order of these values is the wire format shared with
		/// OnDeserialize.
		/// </summary>
		private enum Kind : byte { Blink, Swap, Beside }

		private const float duration = 0.12f;

		/// <summary>
		/// The Blink glide speed is at least sprint speed times this factor; see Decide.
		/// </summary>
		private const float blinkMomentum = 1.15f;

		private const float glideTime = 0.22f;

		/// <summary>
		/// Horizontal velocity set by Decide for Blink and reapplied every tick in FixedUpdate; it
		/// stays zero for the other kinds.
		/// </summary>
		private Vector3 glide;

		private const float stakesDelay = 0.05f;

		/// <summary>
		/// Server-side flag that the blast is still owed; Stakes clears it, so the blast fires
		/// once.
		/// </summary>
		private bool stakesPending;

		/// <summary>
		/// The blast waits until this frame, two frames after scheduling, as well as until
		/// stakesDelay of fixed age has passed.
		/// </summary>
		private int stakesFrame;

		private Kind kind;

		private NetworkInstanceId targetId;

		private Vector3 origin;

		private Vector3 destination;

		/// <summary>
		/// Blast centre: the caster's core before the teleport for Swap, the target's core for
		/// Beside, and the landing point for Blink.
		/// </summary>
		private Vector3 discharge;

		public override void OnEnter()
		{
			base.OnEnter();
			// Only the authority picks the kind and positions; other copies receive them through
			// OnDeserialize.
			if (base.isAuthority)
			{
				Decide();
			}
			Util.PlaySound(SasukeSounds.swap, base.gameObject);
			Flash(origin);
			Flash(destination);
			RinneganEye.Flare(base.gameObject, 0.5f);
			Afterimage.SpawnAt(base.gameObject, origin, new Color(0.7f, 0.45f, 1f), new Color(0.08f, 0.03f, 0.16f, 0.4f), 0.35f);
			if (NetworkServer.active)
			{
				// On a host that is also the authority this runs after Decide, so it reads the
				// freshly chosen fields.
				ServerSide();
			}
		}

		private void Flash(Vector3 feet)
		{
			if (SasukeAssets.swapEffect && base.isAuthority)
			{
				EffectManager.SpawnEffect(SasukeAssets.swapEffect, new EffectData
				{
					origin = feet + Vector3.up,
					scale = 1f
				}, true);
			}
		}

		private void Decide()
		{
			// Captured before the teleport; ServerSide later moves a swapped enemy to this spot.
			origin = base.characterBody.footPosition;
			Ray aimRay = GetAimRay();
			CharacterBody target = Find(aimRay);
			Vector3 facing;
			// A target that Movable rejects falls through to the Beside branch instead of being
			// swapped.
			if (target && Movable(target))
			{
				kind = Kind.Swap;
				targetId = target.netId;
				destination = Placement.Fit(base.characterBody, target.footPosition, target.corePosition);
				discharge = base.characterBody.corePosition;
				facing = origin - destination;
			}
			else if (target)
			{
				kind = Kind.Beside;
				targetId = target.netId;
				Vector3 away = origin - target.footPosition;
				away.y = 0f;
				// Gives the horizontal direction from the target toward the caster. When the
				// caster is almost straight above or below the target (squared length 0.01 or
				// less), it falls back to the reverse aim direction.
				away = ((away.sqrMagnitude > 0.01f) ? away.normalized : (-aimRay.direction));
				// Example: a target radius of 1 puts the spot 4 units from the target's core,
				// toward the caster.
				Vector3 beside = target.corePosition + away * (target.radius + 3f);
				// Snaps the spot to ground found within 8 units below a point 1 unit up; if
				// nothing is hit, the midair spot is kept.
				if (Physics.Raycast(beside + Vector3.up, Vector3.down, out var hitInfo, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
				{
					beside = hitInfo.point;
				}
				destination = Placement.Fit(base.characterBody, beside, target.corePosition);
				discharge = target.corePosition;
				facing = target.corePosition - destination;
			}
			else
			{
				kind = Kind.Blink;
				// Pulled back 0.8 units along the aim, so the landing sits short of whatever the
				// aim point hit.
				Vector3 landing = Targets.AimPoint(base.gameObject, aimRay, 25f) - aimRay.direction * 0.8f;
				// The landing drops only onto ground lying within 2 units below it (the cast
				// starts 0.5 up and runs 2.5).
				if (Physics.Raycast(landing + Vector3.up * 0.5f, Vector3.down, out var groundHit, 2.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
				{
					landing = groundHit.point;
				}
				// A bonded Minato's kunai under the crosshair is where the blink lands.
				if (Bonds.SasukeKizuna.KunaiUnderCrosshair(base.characterBody, aimRay, out var kunai, out var minato))
				{
					landing = kunai;
					Bonds.SasukeKizuna.SwappedWithKunai(base.characterBody, minato, kunai);
				}
				destination = Placement.Fit(base.characterBody, landing, base.characterBody.corePosition + aimRay.direction * 0.5f);
				discharge = destination;
				facing = aimRay.direction;
			}
			// Read before the teleport so that Swap and Beside can restore it unchanged
			// afterwards.
			Vector3 velocity = base.characterMotor ? base.characterMotor.velocity : Vector3.zero;
			TeleportHelper.TeleportBody(base.characterBody, destination);
			if (base.characterMotor)
			{
				if (kind == Kind.Blink)
				{
					// The sprint multiplier is applied only when not already sprinting. Example:
					// moveSpeed 7 with multiplier 1.45 while walking gives 10.15; times 1.15 that
					// is about 11.7, and a higher current speed is kept instead.
					float sprintSpeed = base.characterBody.moveSpeed * (base.characterBody.isSprinting ? 1f : base.characterBody.sprintingSpeedMultiplier);
					Vector3 heading = aimRay.direction;
					// When aiming down with ground within 0.8 units under the landing, the
					// vertical part is dropped so the glide runs along the floor. Aiming straight
					// down then leaves a near-zero vector, and the next line falls back to the raw
					// aim.
					if (heading.y < 0f && Physics.Raycast(destination + Vector3.up * 0.3f, Vector3.down, 0.8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
					{
						heading.y = 0f;
					}
					heading = ((heading.sqrMagnitude > 0.001f) ? heading.normalized : aimRay.direction);
					glide = heading * Mathf.Max(velocity.magnitude, sprintSpeed * blinkMomentum);
					base.characterMotor.velocity = glide;
					// An upward heading forces the motor off the ground so that grounding doesn't
					// cancel the upward velocity.
					if (heading.y > 0.1f)
					{
						base.characterMotor.Motor.ForceUnground(0.1f);
					}
				}
				else
				{
					base.characterMotor.velocity = velocity;
				}
				LaunchFlight.Begin(base.characterBody, true);
			}
			// Flattened so the body only turns around the vertical axis; a near-zero facing leaves
			// the current direction as it is.
			facing.y = 0f;
			if (base.characterDirection && facing.sqrMagnitude > 0.01f)
			{
				base.characterDirection.forward = facing.normalized;
			}
		}

		private CharacterBody Find(Ray aim)
		{
			return Targets.UnderCrosshair(base.gameObject, GetTeam(), aim, 60f, 12f);
		}

		private static bool Movable(CharacterBody enemy)
		{
			// Bosses and champions are never swapped; other enemies need a CharacterMotor or
			// RigidbodyMotor to be moved.
			if (enemy.isBoss || enemy.isChampion)
			{
				return false;
			}
			return enemy.characterMotor || enemy.GetComponent<RigidbodyMotor>();
		}

		private void ServerSide()
		{
			GameObject targetObject = ((targetId != NetworkInstanceId.Invalid) ? Util.FindNetworkObject(targetId) : null);
			CharacterBody target = (targetObject ? targetObject.GetComponent<CharacterBody>() : null);
			// The enemy is moved only if it still exists and is alive on the server. It lands at
			// the caster's old feet with zero velocity and gets a 1 second stun when it can be
			// stunned.
			if (kind == Kind.Swap && target && target.healthComponent && target.healthComponent.alive)
			{
				TeleportHelper.TeleportBody(target, origin);
				if (target.characterMotor)
				{
					target.characterMotor.velocity = Vector3.zero;
				}
				SetStateOnHurt setStateOnHurt = target.GetComponent<SetStateOnHurt>();
				if (setStateOnHurt && setStateOnHurt.canBeStunned)
				{
					setStateOnHurt.SetStun(1f);
				}
			}
			// Blink neither blasts nor shows stakes.
			if (kind == Kind.Blink)
			{
				return;
			}
			stakesPending = true;
			stakesFrame = Time.frameCount + 2;
			if (SasukeAssets.entonStakesEffect)
			{
				bool alive = target && target.healthComponent && target.healthComponent.alive;
				// Stakes appear at the caster's old spot for Swap, under a living Beside target,
				// or at the discharge point when the target is gone.
				Vector3 spot = ((kind == Kind.Swap) ? origin : (alive ? target.footPosition : discharge));
				if (Physics.Raycast(spot + Vector3.up, Vector3.down, out var hitInfo, 12f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
				{
					spot = hitInfo.point;
				}
				// Scale follows target size: a core 1 unit above the feet with radius 1.5 gives
				// max(1, 1.5)*2+1 = 4. Without a live target the scale is 3, and the result is
				// clamped to the range 3 to 9.
				float scale = (alive ? (Mathf.Max(target.corePosition.y - target.footPosition.y, target.radius) * 2f + 1f) : 3f);
				EffectManager.SpawnEffect(SasukeAssets.entonStakesEffect, new EffectData
				{
					origin = spot,
					rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f),
					scale = Mathf.Clamp(scale, 3f, 9f)
				}, true);
			}
		}

		private void Stakes()
		{
			// Cleared before firing so that FixedUpdate and OnExit cannot both fire the blast.
			stakesPending = false;
			DamageTypeCombo damageType = DamageTypeCombo.GenericUtility;
			damageType.damageType |= DamageType.Stun1s;
			// Deals a flat 2.5 times the caster's damage within 6 units, with no knockback and a 1
			// second stun added to the utility damage type.
			BlastAttack blastAttack = new BlastAttack
			{
				attacker = base.gameObject,
				inflictor = base.gameObject,
				teamIndex = GetTeam(),
				attackerFiltering = AttackerFiltering.NeverHitSelf,
				position = discharge,
				radius = 6f,
				falloffModel = BlastAttack.FalloffModel.None,
				baseDamage = 2.5f * base.characterBody.damage,
				baseForce = 0f,
				crit = base.characterBody.RollCrit(),
				damageType = damageType,
				procCoefficient = 1f
			};
			SasukeDamage.MarkAmaterasu(blastAttack);
			blastAttack.Fire();
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Server only; both the fixed-age delay and the frame count must have passed.
			if (NetworkServer.active && stakesPending && base.fixedAge >= stakesDelay && Time.frameCount >= stakesFrame)
			{
				Stakes();
			}
			if (base.isAuthority && kind == Kind.Blink && base.characterMotor && glide.sqrMagnitude > 0.01f)
			{
				// Reapplies the horizontal glide each tick and leaves vertical velocity to gravity
				// and the motor.
				base.characterMotor.velocity = new Vector3(glide.x, base.characterMotor.velocity.y, glide.z);
			}
			if (base.isAuthority && base.fixedAge >= ((kind == Kind.Blink) ? glideTime : duration))
			{
				outer.SetNextStateToMain();
			}
		}

		public override void OnExit()
		{
			// Fires an owed blast if the state is left before FixedUpdate got to it.
			if (NetworkServer.active && stakesPending)
			{
				Stakes();
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}

		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			// The write order must match OnDeserialize field for field.
			writer.Write((byte)kind);
			writer.Write(targetId);
			writer.Write(origin);
			writer.Write(destination);
			writer.Write(discharge);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			kind = (Kind)reader.ReadByte();
			targetId = reader.ReadNetworkId();
			origin = reader.ReadVector3();
			destination = reader.ReadVector3();
			discharge = reader.ReadVector3();
		}
	}
}
