/*
 * The finishing blast of the gravity technique, at a point handed in as core. It clears the pull
 * visual and shakes the camera. On the server it hits everything within 11 units for 7 times the
 * caster's damage, with a downward shove and a stun, then ends the field. The core reaches other
 * copies through OnSerialize, and the authority returns to main after 0.45 s.
 */
using EntityStates;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
	public class ChibakuCrush : BaseSkillState
	{
		private const float duration = 0.45f;

		/// <summary>
		/// Set by whoever creates the state before it enters; non-authority copies get it from
		/// OnDeserialize.
		/// </summary>
		public Vector3 core;

		public override void OnEnter()
		{
			base.OnEnter();
			ChibakuVisual chibakuVisual = ChibakuVisual.Of(base.gameObject);
			if (chibakuVisual)
			{
				chibakuVisual.Clear();
			}
			Util.PlaySound(SasukeSounds.arrowBurst, base.gameObject);
			// The shake runs on every copy, centred on the core.
			ShakeEmitter.CreateSimpleShakeEmitter(core, new Wave
			{
				amplitude = 3.5f,
				frequency = 18f,
				cycleOffset = 0f
			}, 0.45f, 44f, true);
			if (base.isAuthority && SasukeAssets.chibakuCrushEffect)
			{
				EffectManager.SpawnEffect(SasukeAssets.chibakuCrushEffect, new EffectData
				{
					origin = core,
					scale = 11f
				}, true);
			}
			// Damage and ending the field happen only on the server; clients stop after the
			// visuals.
			if (!NetworkServer.active)
			{
				return;
			}
			DamageTypeCombo damageType = DamageTypeCombo.GenericSpecial;
			damageType.damageType |= DamageType.Stun1s;
			// With no line-of-sight check, walls don't shield targets inside the radius.
			new BlastAttack
			{
				attacker = base.gameObject,
				inflictor = base.gameObject,
				teamIndex = GetTeam(),
				attackerFiltering = AttackerFiltering.NeverHitSelf,
				position = core,
				radius = 11f,
				falloffModel = BlastAttack.FalloffModel.None,
				baseDamage = 7f * base.characterBody.damage,
				baseForce = 1500f,
				bonusForce = Vector3.down * 1200f,
				crit = base.characterBody.RollCrit(),
				damageType = damageType,
				procCoefficient = 1f,
				losType = BlastAttack.LoSType.None
			}.Fire();
			ChibakuField.End(base.characterBody);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.isAuthority && base.fixedAge >= duration)
			{
				outer.SetNextStateToMain();
			}
		}

		public override void OnExit()
		{
			if (NetworkServer.active)
			{
				ChibakuField.End(base.characterBody);
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return (InterruptPriority)9;
		}

		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			writer.Write(core);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			core = reader.ReadVector3();
		}
	}
}
