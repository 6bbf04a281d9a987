/*
 * Entity state for a Kizuna combo part in which Susanoo's ribs rise, Sasuke swaps into the sky
 * above the target, hovers, then dives and lands a slam. FixedUpdate reads named times from combo:
 * ribs, eye, swap, dive and explode. The up flag set at swap selects the movement: hold before it,
 * hover until dive, a straight descent until explode, then hold. A trail spawned at dive is
 * detached on landing or on exit.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    public class SwapShurikenSasuke : RinneganKizunaPart
    {
        bool up;
        GameObject trail;

        // the dive's sky over the ground
        Vector3 Sky => target + Vector3.up * combo["skyHeight"];

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            // Moves to the target, facing back along forward.
            StepTo(target, -forward);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            if (Passed("ribs"))
            {
                // The veil stays up from ribs until the swap.
                SusanooVeil.Show(gameObject, combo["swap"] - combo["ribs"], false);
                Util.PlaySound(SasukeSounds.susanooRise, gameObject);
            }
            if (Passed("eye"))
            {
                RinneganEye.Flare(gameObject, 0.8f);
                PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.2f, 0.06f);
                Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Grunt, 1f, true);
            }
            if (Passed("swap")) Swap();
            if (Passed("dive")) Dive();
            if (Passed("explode")) Land();

            // During the dive the body tracks a point interpolated from Sky to target. Example:
            // dive 1.0, explode 1.5, fixedAge 1.25 gives fraction 0.5, halfway down; the 0.05
            // floor keeps a zero-length window from dividing by zero.
            if (!up) Hold();
            else if (fixedAge < combo["dive"]) Hover();
            else if (fixedAge < combo["explode"])
                Track(Vector3.Lerp(Sky, target,
                    (fixedAge - combo["dive"]) / Mathf.Max(0.05f, combo["explode"] - combo["dive"])), 150f);
            else Hold();
        }

        void Swap()
        {
            up = true;
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.1f);
            // Setting up first switches FixedUpdate to hovering on the next tick.
            StepInto(Sky);
            // The fold is shown at sphereHeight above the target.
            Fold(target + Vector3.up * combo["sphereHeight"], 2f);
            PlayCrossfade("FullBody, Override", "DiveStart", "Roll.playbackRate", 0.5f, 0.05f);
        }

        void Dive()
        {
            PlayCrossfade("FullBody, Override", "DiveFall", 0.05f);
            // The veil covers the whole descent plus 0.4 s past the landing.
            SasukeRinneganMod.Survivors.SasukeRinnegan.Components.SusanooVeil.Show(gameObject,
                combo["explode"] - combo["dive"] + 0.4f, false);
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Dive, 1f, true);
            var chest = FindModelChild("Chest");
            if (chest && SasukeAssets.blackDashTrailPrefab)
            {
                trail = Object.Instantiate(SasukeAssets.blackDashTrailPrefab, chest);
                trail.transform.localPosition = Vector3.zero;
            }
        }

        void Land()
        {
            ReleaseTrail();
            PlayCrossfade("FullBody, Override", "DiveLand", "Roll.playbackRate", 0.9f, 0.04f);
            Spawn(SasukeAssets.susanooSlamEffect, target, Quaternion.LookRotation(-forward), 1f);
            Spawn(SasukeAssets.susanooImpactEffect, target, combo.radius * 0.55f);
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            Shake(target, 5f, 0.6f, combo.radius * 4f);
            // The final strike carries a large upward vector, compared with the ShadowSwap finish.
            FinalStrike(Vector3.up * 1500f, false);
        }

        void ReleaseTrail()
        {
            if (!trail) return;
            trail.transform.SetParent(null, true);
            var renderer = trail.GetComponent<TrailRenderer>();
            if (renderer) renderer.emitting = false;
            // The trail is detached and left to fade, 0.1 s past its time, or 0.5 s without a
            // renderer.
            Object.Destroy(trail, renderer ? renderer.time + 0.1f : 0.5f);
            trail = null;
        }

        public override void OnExit()
        {
            // Releasing here covers leaving the state mid-dive.
            ReleaseTrail();
            base.OnExit();
        }
    }
}
