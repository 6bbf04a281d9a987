/*
 * Two charge states for a held secondary skill. ChidoriGather tells a quick release from a hold. A
 * release goes to ChidoriRush; a hold past 0.2 s goes to EntonGather and then to ChidoriRush with
 * enton set. Both states call ChidoriHold each tick to face along the aim, damp movement and mark
 * the held button as claimed.
 */
using EntityStates;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
	public class ChidoriGather : BaseSkillState, IChidoriState
	{
		private float duration;

		private bool released;

		private float upFor;

		public override void OnEnter()
		{
			base.OnEnter();
			// Scales with attack speed: at attack speed 2 this is 0.05 s.
			duration = 0.1f / attackSpeedStat;
			if (base.isAuthority)
			{
				SkillCancel.CancelCombo(base.gameObject);
			}
			PlayCrossfade("FullBody, Override", "ChidoriStart", "Roll.playbackRate", Mathf.Max(duration, 0.15f) * 1.5f, 0.04f);
			SasukeCast.Get(base.gameObject).Light(GetModelChildLocator(), SasukeAssets.blackChidoriPrefab, "ChidoriPoint");
			Util.PlaySound(SasukeSounds.bladeCrackle, base.gameObject);
			StartAimMode(duration + 1f, false);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			ChidoriHold.Steady(this);
			if (!base.isAuthority)
			{
				return;
			}
			ChidoriHold.Claim(this);
			// Counts how long the button has been up and resets to zero while it is held; 0.05 s
			// up counts as a release.
			upFor = ((!base.inputBank || !base.inputBank.skill2.down) ? (upFor + Time.fixedDeltaTime) : 0f);
			if (upFor >= 0.05f)
			{
				released = true;
			}
			// A release waits out duration before rushing; a button still held at 0.2 s switches
			// to the Enton charge.
			if (released && base.fixedAge >= duration)
			{
				outer.SetNextState(new ChidoriRush());
			}
			else if (!released && upFor <= 0f && base.fixedAge >= 0.2f)
			{
				outer.SetNextState(new EntonGather());
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
	public class EntonGather : BaseSkillState, IChidoriState
	{
		private float duration;

		public override void OnEnter()
		{
			base.OnEnter();
			// At attack speed 1 this is 0.4 s; at 3 the formula gives 0, so the 0.12 floor
			// applies.
			duration = Mathf.Max(0.12f, 0.6f / attackSpeedStat - 0.2f);
			SasukeCast.Get(base.gameObject).Light(GetModelChildLocator(), SasukeAssets.entonChidoriPrefab, "ChidoriPoint");
			RinneganEye.Flare(base.gameObject, duration);
			Util.PlaySound(SasukeSounds.bladeCrackle, base.gameObject);
			StartAimMode(duration + 1f, false);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			ChidoriHold.Steady(this);
			ChidoriHold.Claim(this);
			if (base.isAuthority && base.fixedAge >= duration)
			{
				outer.SetNextState(new ChidoriRush
				{
					enton = true
				});
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
	internal static class ChidoriHold
	{
		public static void Claim(EntityStates.BaseSkillState state)
		{
			if (state.isAuthority && state.inputBank && state.inputBank.skill2.down)
			{
				state.inputBank.skill2.hasPressBeenClaimed = true;
			}
		}

		public static void Steady(EntityStates.BaseSkillState state)
		{
			CharacterDirection characterDirection = state.characterDirection;
			if (characterDirection)
			{
				// Turns every copy toward the aim, or keeps the current forward when there is no
				// input bank.
				characterDirection.moveVector = (state.inputBank ? state.inputBank.aimDirection : characterDirection.forward);
			}
			CharacterMotor characterMotor = state.characterMotor;
			if (state.isAuthority && characterMotor)
			{
				Vector3 velocity = characterMotor.velocity;
				// On the authority only: keeps 80% of horizontal speed each tick and caps falling
				// speed at 1 unit per second, so (10, -5, 0) becomes (8, -1, 0).
				characterMotor.velocity = new Vector3(velocity.x * 0.8f, Mathf.Max(velocity.y, -1f), velocity.z * 0.8f);
			}
		}
	}
}
