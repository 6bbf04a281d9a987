/*
 * Moves the boss to a serialized destination in one jump. He holds still for a quarter second,
 * then vanishes from his feet and reappears beside the grounded destination, facing it. The jump
 * runs once, guarded by a flag, while the hold runs every tick; the authority returns to the main
 * state at 0.8 seconds.
 */
using EntityStates;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    public class RgBossBlink : RgBossState
    {
        /// <summary>
        /// Set before the state starts and sent to other machines through OnSerialize, so every
        /// peer shows the arrival and faces the same point.
        /// </summary>
        public Vector3 destination;
        bool gone;

        public override void OnEnter()
        {
            base.OnEnter();
            RinneganEye.Flare(gameObject, 0.8f);
            Util.PlaySound(SasukeSounds.swap, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            if (!gone && fixedAge >= 0.25f)
            {
                gone = true;

                Swapped(characterBody.footPosition, 3f);

                // Arriving short means falling short: never past the wall, never off a balcony.
                Vector3 goal = Short(characterBody.footPosition, RgStrike.Ground(destination, 6f, 30f));
                // Short moves the landing to ground beside the point rather than onto it, so he
                // arrives next to the destination.
                PlaceFeet(goal);
                Swapped(goal, 3f);
                Face(destination);
                Play("Land", 0.4f, 0.05f);
            }

            if (isAuthority && fixedAge >= 0.8f)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(destination);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            destination = reader.ReadVector3();
        }
    }
}
