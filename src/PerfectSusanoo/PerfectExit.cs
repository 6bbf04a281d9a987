using EntityStates;
using RoR2;
using SasukeRinneganMod.Forms;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo
{
    public class PerfectExit : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();

            PerfectFx.Spawn(SasukeAssets.susanooImpactEffect, characterBody.corePosition, 4f);

            // The smoke covers the exact moment the two bodies trade places, so the switch is
            // momentary rather than a pop.
            FormController.ShowNow(gameObject, false);
            // Visuals switch on every machine; only the server clears the form.
            if (NetworkServer.active)
            {
                FormController.ServerExit(characterBody);
            }

            Util.PlaySound(SasukeSounds.swap, gameObject);

            // Puts out any Chidori still in the hand.
            HandChidori.PutOut(gameObject);

            if (characterBody)
            {
                LaunchFlight.Begin(characterBody, true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The exit holds for 0.45 seconds before returning to the main state.
            if (fixedAge >= PerfectStaticValues.exitDuration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // As on entry, only death interrupts the exit.
            return InterruptPriority.Death;
        }
    }
}
