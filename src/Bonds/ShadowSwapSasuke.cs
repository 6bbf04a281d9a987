/*
 * Entity state for a Kizuna combo part in which Sasuke lights a Chidori, swaps behind the target
 * and dashes through it. FixedUpdate drives a timeline of named times from combo: chidori, eye,
 * swap, clash and burst. Between swap and clash the body charges toward the target; clash lands
 * one hit, evenly spaced grind ticks follow, and burst ends with the final strike. The trail
 * spawned at swap is detached on clash or on exit.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    public class ShadowSwapSasuke : RinneganKizunaPart
    {
        /// <summary>
        /// stopShort is the gap in units kept from the target at the end of the dash; afterimages
        /// spawn every 0.05 s while charging.
        /// </summary>
        const float stopShort = 1.2f, afterimageInterval = 0.05f;
        Vector3 stand, behind; bool charging, struck; float nextAfterimage;
        GameObject trail; int ticks, ticksDone;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            // ticks is rounded from the combo value and never drops below 1, which keeps the tick
            // interval finite.
            ticks = Mathf.Max(1, Mathf.RoundToInt(combo["ticks"]));
            // StepTo's result is stored as the standing point.
            stand = StepTo(KizunaCombos.SwapStand(combo, target, forward), forward);
            behind = KizunaCombos.SwapBehind(combo, target, forward);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            if (Passed("chidori"))
            {
                LightChidori();
                // The playback time spans chidori to eye, so the start animation ends as the
                // Rinnegan flares.
                PlayCrossfade("FullBody, Override", "ChidoriStart", "Roll.playbackRate", combo["eye"] - combo["chidori"], 0.06f);
                Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Chidori, 1f, true);
            }
            if (Passed("eye"))
            {
                // The flare lasts until the swap plus 0.3 s.
                RinneganEye.Flare(gameObject, combo["swap"] - combo["eye"] + 0.3f);
                PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", stopShort, 0.08f);
                Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Grunt, 1f, true);
            }
            if (Passed("swap")) Swap();
            // struck makes the clash fire once and also ends the charge movement below.
            if (charging && !struck && fixedAge >= combo["clash"]) Clash();
            // Ticks fall at the midpoints of equal slices of the clash-to-burst window. Example:
            // clash 1.0, burst 2.0, 4 ticks gives interval 0.25 and ticks at 1.125, 1.375, 1.625
            // and 1.875; the while loop catches up if several come due in one frame.
            float interval = (combo["burst"] - combo["clash"]) / ticks;
            while (ticksDone < ticks && fixedAge >= combo["clash"] + interval * (ticksDone + 0.5f))
                Grind(++ticksDone);
            if (Passed("burst")) Last();

            if (charging && !struck)
            {
                // Speed is chosen to cover the behind-to-target distance within the swap-to-clash
                // window; the 0.1 floor avoids dividing by zero when both times coincide.
                float speed = Vector3.Distance(behind, target) / Mathf.Max(0.1f, combo["clash"] - combo["swap"]);
                // Aims 1.2 units short of the target along the approach line, so the body stops in
                // front of it rather than inside it.
                MoveToward(target - (target - behind).normalized * stopShort, speed);
                if (fixedAge >= nextAfterimage)
                {
                    nextAfterimage = fixedAge + afterimageInterval;
                    Afterimage.Spawn(gameObject, new Color(0.8f, 0.78f, 1f),
                        new Color(0.02f, 0.01f, 0.04f, 0.6f), 0.3f);
                }
            }
            else Hold();
        }

        void Swap()
        {
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.05f);
            // Two folds are shown, over the target and at the mirrored standing spot, before
            // Sasuke is moved behind the target facing it.
            Fold(KizunaCombos.SwapOver(combo, target) + Vector3.up, 1.3f);
            Fold(KizunaCombos.SwapStand(combo, target, forward, true) + Vector3.up, 1.1f);
            StepTo(behind, target - behind);
            charging = true;
            PlayCrossfade("FullBody, Override", "ChidoriDash", 0.03f);
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            var chest = FindModelChild("Chest");
            if (chest && SasukeAssets.blackDashTrailPrefab)
            {
                // The trail is parented to the chest so it follows the dash.
                trail = Object.Instantiate(SasukeAssets.blackDashTrailPrefab, chest);
                trail.transform.localPosition = Vector3.zero;
            }
        }

        void Clash()
        {
            struck = true;
            ReleaseTrail();
            PlayCrossfade("FullBody, Override", "ChidoriEnd", "Roll.playbackRate", (combo["burst"] - combo["clash"]) * stopShort, 0.04f);
            // The burst effect is sized to half the tick radius.
            Spawn(SasukeAssets.blackChidoriBurstEffect, target + Vector3.up, combo["tickRadius"] * 0.5f);
            Shake(target, 3f, 0.25f, combo.radius * 4f);
            Strike(target + Vector3.up, combo["tickRadius"], combo["tickDamage"], 300f, 1f, true, false);
        }

        void Grind(int index)
        {
            // Each tick turns the bolt 72° further around the target, so five consecutive ticks
            // circle it once; the crackle sound plays on odd ticks only.
            var dir = Quaternion.AngleAxis(72f * index, Vector3.up) * forward;
            var flash = Kizuna.Ground(target + dir * combo["tickRadius"] * 0.7f, 3f, 6f);
            LightningBolt.Create(target + Vector3.up, flash + Vector3.up * 0.3f, 0.25f, 0.25f, true, true);
            if (index % 2 == 1) Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
            Strike(target + Vector3.up, combo["tickRadius"], combo["tickDamage"], -200f, 0.5f, false, false);
        }

        void Last()
        {
            ClearChidori();
            FinalStrike(Vector3.up * 800f, false);
            Spawn(SasukeAssets.blackChidoriBurstEffect, target + Vector3.up, combo.radius * 0.5f);
            // Five bolts at 72° steps ring the target at 0.45 of the combo radius.
            for (int i = 0; i < 5; i++)
            {
                var dir = Quaternion.Euler(0f, 72f * i, 0f) * forward;
                var flash = Kizuna.Ground(target + dir * combo.radius * 0.45f, 3f, 6f);
                LightningBolt.Create(target + Vector3.up, flash + Vector3.up * 0.3f, 0.4f, 0.35f, true, true);
            }
        }

        void ReleaseTrail()
        {
            if (!trail) return;
            // Detaching in world space leaves the trail where it is, and stopping emission lets
            // the drawn segment fade before destruction, 0.1 s after the trail's time, or after
            // 0.5 s if there is no renderer. Clearing the field makes a second call do nothing.
            trail.transform.SetParent(null, true);
            var renderer = trail.GetComponent<TrailRenderer>();
            if (renderer) renderer.emitting = false;
            Object.Destroy(trail, renderer ? renderer.time + 0.1f : 0.5f);
            trail = null;
        }

        public override void OnExit()
        {
            // Releasing here covers an exit before the clash, when the trail is still attached.
            ReleaseTrail();
            base.OnExit();
        }
    }
}
