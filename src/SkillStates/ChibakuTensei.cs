/*
 * The holding phase of a gravity technique. The authority picks a core point above the ground or
 * target under the crosshair; the server then starts a pulling field and every copy starts the
 * visual. It hands off to ChibakuCrush with the same core when skill4 is pressed after 0.6 s, or
 * at 3 s. The static helpers find this state on a body's state machine named "Tensei", so other
 * code can read its core or end it.
 */
using EntityStates;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
	public class ChibakuTensei : BaseSkillState
	{
		private Vector3 core;

		/// <summary>
		/// True when the next state is ChibakuCrush, so OnExit leaves the field and visual for the
		/// crush to clean up.
		/// </summary>
		private bool crushing;

		public static bool Going(GameObject bodyObject, out Vector3 core)
		{
			EntityStateMachine entityStateMachine = (bodyObject ? EntityStateMachine.FindByCustomName(bodyObject, "Tensei") : null);
			ChibakuTensei chibakuTensei = ((entityStateMachine != null) ? (entityStateMachine.state as ChibakuTensei) : null);
			// Returns false and a zero vector when the body, the machine or this state is missing.
			core = ((chibakuTensei != null) ? chibakuTensei.core : new Vector3());
			return chibakuTensei != null;
		}

		public static void LetGo(GameObject bodyObject)
		{
			EntityStateMachine entityStateMachine = (bodyObject ? EntityStateMachine.FindByCustomName(bodyObject, "Tensei") : null);
			if (entityStateMachine && entityStateMachine.state is ChibakuTensei)
			{
				entityStateMachine.SetNextStateToMain();
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();
			if (base.isAuthority)
			{
				Ray aimRay = GetAimRay();
				CharacterBody target = Targets.UnderCrosshair(base.gameObject, GetTeam(), aimRay, 60f, 10f);
				Vector3 ground = Targets.AimPoint(base.gameObject, aimRay, 60f);
				if (target)
				{
					// When an enemy is targeted, uses the floor up to 40 units below its core, or
					// its feet if no floor is found.
					ground = ((!Physics.Raycast(target.corePosition, Vector3.down, out var floorHit, 40f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) ? target.footPosition : floorHit.point);
				}
				float height = 9f;
				// Lowers the core under a ceiling: the cast runs from 0.5 above the ground up to
				// 12 units. A hit at distance 7 gives height max(2, 7-3) = 4; with no hit the
				// height stays 9.
				if (Physics.Raycast(ground + Vector3.up * 0.5f, Vector3.up, out var ceilingHit, height + 3f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
				{
					height = Mathf.Max(2f, ceilingHit.distance - 3f);
				}
				core = ground + Vector3.up * height;
				// Keeps the core from sitting below a targeted enemy's core.
				if (target && target.corePosition.y > core.y)
				{
					core.y = target.corePosition.y;
				}
			}
			if (NetworkServer.active)
			{
				// The field exists only on the server; the visual on the next line runs on every
				// copy with the shared core.
				ChibakuField.Begin(base.characterBody, core, 24f, 4f);
			}
			ChibakuVisual.Begin(base.gameObject, core, 24f, 3f);
			PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.2f, 0.08f);
			RinneganEye.Flare(base.gameObject, 1.2f);
			Util.PlaySound(SasukeSounds.chibakuCast, base.gameObject);
			StormVoice.Say(base.gameObject, SasukeVoiceLines.ChibakuTensei, 1f, true);
			if (base.isAuthority && SasukeAssets.chibakuPullEffect)
			{
				EffectManager.SpawnEffect(SasukeAssets.chibakuPullEffect, new EffectData
				{
					origin = core,
					scale = 15f
				}, true);
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!base.isAuthority)
			{
				return;
			}
			// A skill4 press counts only after 0.6 s; at 3 s the crush starts by itself.
			if ((base.fixedAge >= 0.6f && base.inputBank && base.inputBank.skill4.justPressed) || base.fixedAge >= 3f)
			{
				outer.SetNextState(new ChibakuCrush
				{
					core = core
				});
			}
		}

		public override void ModifyNextState(EntityState nextState)
		{
			base.ModifyNextState(nextState);
			crushing = nextState is ChibakuCrush;
		}

		public override void OnExit()
		{
			// Any other exit, such as LetGo, ends the field on the server and clears the visual
			// here.
			if (!crushing)
			{
				if (NetworkServer.active)
				{
					ChibakuField.End(base.characterBody);
				}
				ChibakuVisual chibakuVisual = ChibakuVisual.Of(base.gameObject);
				if (chibakuVisual)
				{
					chibakuVisual.Clear();
				}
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
