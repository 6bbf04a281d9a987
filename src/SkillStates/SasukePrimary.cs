/*
 * Picks the real primary attack on the authority and replaces itself at once. On the ground, the
 * step from SteppedSkillDef chooses swings 0 to 3, and any step of 4 or more becomes the finisher.
 * In the air, the per-character AirChain decides: a steep downward aim starts a single dive on the
 * Body machine, and anything else is the next air blow.
 */
using EntityStates;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
    public class SasukePrimary : BaseSkillState, RoR2.Skills.SteppedSkillDef.IStepSetter
    {
        public int step;

        public void SetStep(int i)
        {
            step = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority chooses the next state.
            if (!isAuthority) return;

            if (isGrounded)
            {
                if (step >= 4)
                    outer.SetNextState(new KusanagiFinisher());
                else
                    outer.SetNextState(new Kusanagi { swingIndex = step });
                return;
            }

            // Aimed more than 35 degrees below the horizontal, the finale
            // goes down - at whatever is there to be hit. Anything shallower
            // is another of the strikes.
            AirChain chain = AirChain.Get(gameObject);
            // The spent flag allows one dive per chain.
            if (!chain.spent && AirChain.LookingDown(GetAimRay().direction, 35f))
            {
                chain.spent = true;
                var body = EntityStateMachine.FindByCustomName(gameObject, "Body");
                // The dive runs on the Body machine at Skill priority, so this machine simply
                // returns to main.
                if (body) body.SetInterruptState(new KusanagiDive(), InterruptPriority.Skill);
                outer.SetNextStateToMain();
                return;
            }

            // The blow cycles 0, 1, 2 with the hit count; a fifth hit (hits = 4) gives blow 1.
            outer.SetNextState(new AirKusanagi { blow = chain.hits % 3 });
            chain.hits++;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }
}
