/*
 * Holds the boss in place while RgSusState.TurnAfter keeps turning him each tick; the authority
 * returns to the main state after duration seconds. The duration is serialized so other machines
 * run the same length, and the dash, rocks and swap states enter it with 1.5.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    // The hitch after the things he makes, held while he watches them go off.
    // It stands still but keeps turning.
    public class RgBossRest : RgBossState
    {
        public float duration = 1f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            RgSusState.TurnAfter(isAuthority, characterBody, GetComponent<RinneganBossBrain>());

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(duration);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            duration = reader.ReadSingle();
        }
    }
}
