/*
 * Two bond moves built on RinneganKizunaPart, each run by named times in its combo that
 * FixedUpdate checks with Passed. In ChibakuKirinSasuke, entry places him and fixes a core point
 * above the target. The cast phase then starts a server-side gravity field and a local visual at
 * that core, the strike phase tears both down and fires a blast there, and the burst phase lands
 * the final strike on the target. In ExecutionSwapSasuke, swap effects play at scheduled times,
 * then he teleports behind the target and flies at it with a trail until the hit. Both undo their
 * leftovers in OnExit if cut short.
 */
using KizunaMod.Ichiraku;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    // -- Chibaku Tensei ---------------------------------------------------------------------

    /// <summary>
    /// Chibaku Tensei as a bond move: a core of gravity is raised over the target, then it is
    /// broken into a crushing blast and a last strike lands on the target.
    /// </summary>
    public class ChibakuKirinSasuke : RinneganKizunaPart
    {
        /// <summary>
        /// The point the field, visual and crush blast all use; set in OnEnter and not moved
        /// afterwards.
        /// </summary>
        private Vector3 core;
        /// <summary>
        /// True from Cast until Release, so the teardown in Release runs once even though both
        /// Break and OnExit call it.
        /// </summary>
        private bool held;

        public override void OnEnter()
        {
            base.OnEnter();
            // With no combo data the state does nothing; the same guard in FixedUpdate keeps every
            // phase from reading it.
            if (combo == null) return;
            // Both combo offsets are negated, so he stands on the opposite side and end from the
            // other move's opening, facing forward.
            StepTo(Frame(-combo["standSide"], -combo["standDistance"], 0f), forward);

            // The ray starts 0.5 above the target and reaches coreHeight + 3 upward; on a hit the
            // core moves to distance - 3 above the target, never below 2. Example: a ceiling found
            // 8 up gives a core 5 up, one found 4 up gives 2.
            core = target + Vector3.up * combo["coreHeight"];
            // a low ceiling: the sphere sits just under it instead of inside it
            if (Physics.Raycast(target + Vector3.up * 0.5f, Vector3.up, out RaycastHit high,
                                combo["coreHeight"] + 3f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                core = target + Vector3.up * Mathf.Max(2f, high.distance - 3f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();

            // Checked in cast, strike, burst order, so if several times pass in one tick Cast sets
            // held before Break releases it.
            if (Passed("cast")) Cast();
            if (Passed("strike")) Break();
            if (Passed("burst")) Last();
        }

        private void Cast()
        {
            held = true;
            // Seconds from cast to strike, the life of the visual; e.g. cast 0.5 and strike 2.0
            // give 1.5 s.
            float until = combo["strike"] - combo["cast"];

            // The field exists only on the server and is given half a second more than the visual;
            // Break normally ends it at the strike time through Release.
            if (NetworkServer.active) ChibakuField.Begin(characterBody, core, combo["fieldRadius"], until + 0.5f);
            ChibakuVisual.Begin(gameObject, core, combo["fieldRadius"], until);

            PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.4f, 0.08f);
            RinneganEye.Flare(gameObject, 1.4f);
            Spawn(SasukeAssets.chibakuPullEffect, core, 15f);
            Util.PlaySound(SasukeSounds.chibakuCast, gameObject);
            Modules.StormVoice.Say(gameObject, SasukeVoiceLines.ChibakuTensei, 1f, true);
        }

        private void Break()
        {
            Release();
            Spawn(SasukeAssets.chibakuCrushEffect, core, 11f);
            Util.PlaySound(SasukeSounds.arrowBurst, gameObject);
            Shake(core, 4f, 0.45f, combo.radius * 5f);

            // The effects above play on every instance running the state, while the damage is
            // fired by the authority alone so it lands once.
            if (!isAuthority) return;
            var flags = DamageTypeCombo.GenericSpecial;
            flags.damageType |= DamageType.Stun1s;
            // FinalBlast supplies the shared settings; position, radius, damage and forces are
            // then overridden for a stunning crush at the core.
            BlastAttack attack = FinalBlast(flags);
            attack.position = core;
            attack.radius = 11f;
            attack.baseDamage = damageStat * combo["crushDamage"];
            attack.baseForce = 600f;
            attack.bonusForce = Vector3.down * 2500f; // down onto the stone
            attack.Fire();
        }

        private void Release()
        {
            if (!held) return;
            held = false;
            ChibakuVisual visual = ChibakuVisual.Of(gameObject);
            if (visual != null) visual.Clear();
            // Ended on the server only, matching where Cast began it.
            if (NetworkServer.active) ChibakuField.End(characterBody);
        }

        private void Last()
        {
            // The closing hit pushes the target down; FinalStrike returns early off authority, so
            // the effects below still play everywhere.
            FinalStrike(Vector3.down * 800f, false);
            Spawn(SasukeAssets.chibakuCrushEffect, target + Vector3.up * 1.5f, combo.radius * 0.6f);
            Spawn(SasukeAssets.susanooImpactEffect, target, combo.radius * 0.5f);
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            Shake(target, 5f, 0.6f, combo.radius * 4f);
        }

        public override void OnExit()
        {
            // Removes the field and visual if the state ends before the strike phase.
            Release();
            base.OnExit();
        }
    }

    // -- executions -------------------------------------------------------------------------

    /// <summary>
    /// An execution: he swaps between afterimage spots, one per step of the combo, then charges
    /// the Chidori, dashes from behind the target and strikes, leaving a dark trail and
    /// afterimages while he dashes.
    /// </summary>
    public class ExecutionSwapSasuke : RinneganKizunaPart
    {
        /// <summary>Over where she fell, never through it.</summary>
        private const float stopShort = 1.2f;
        /// <summary>
        /// Seconds between afterimages while charging, about twenty a second.
        /// </summary>
        private const float afterimageInterval = 0.05f;
        /// <summary>
        /// Where the dash starts, fixed in OnEnter from the combo, the target and forward.
        /// </summary>
        private UnityEngine.Vector3 behind;

        /// <summary>The trail, only while he dashes.</summary>
        private UnityEngine.GameObject trail;

        /// <summary>
        /// True from Last until Hit; while set, FixedUpdate moves him instead of holding him.
        /// </summary>
        private bool charging;
        /// <summary>
        /// Swaps already played, which is also the index of the next one.
        /// </summary>
        private int swapped;

        /// <summary>
        /// fixedAge at which the next afterimage may spawn.
        /// </summary>
        private float nextAfterimage;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            // Opens on the sasukeSide offset at the same standDistance back as the Chibaku move.
            StepTo(Frame(combo["sasukeSide"], -combo["standDistance"], 0f), forward);
            behind = KizunaMod.KizunaCombos.ExecutionBehind(combo, target, forward);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            if (Passed("eye"))
            {
                // The eye flare lasts until the dash starts, and the cast gesture is stretched to
                // run 0.3 s past the Chidori time.
                RinneganEye.Flare(gameObject, combo["last"] - combo["eye"]);
                PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate",
                              combo["chidori"] - combo["eye"] + 0.3f, 0.08f);
                Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Grunt, 1f, true);
            }

            int count = KizunaMod.KizunaCombos.ExecutionCount(combo);
            // A while rather than an if lets several overdue swaps play in one tick, each index
            // once since swapped only grows.
            while (swapped < count && fixedAge >= KizunaMod.KizunaCombos.ExecutionTime(combo, swapped))
                Swap(swapped++);

            if (Passed("chidori"))
            {
                // Clears the gesture layer the eye phase started before the full-body charge
                // begins.
                PlayCrossfade("Gesture, Override", "BufferEmpty", 0.1f);
                LightChidori(false);
                // The charge animation is stretched to last until the dash at the last time.
                PlayCrossfade("FullBody, Override", "ChidoriStart", "Roll.playbackRate", combo["last"] - combo["chidori"], 0.06f);
                Modules.StormVoice.Say(gameObject, SasukeVoiceLines.Chidori, 1f, true);
            }
            if (Passed("last")) Last();
            if (Passed("hit")) Hit();

            if (charging)
            {
                // he flies at her at a speed that lands him over where she fell
                float dash = Vector3.Distance(behind, target) / Mathf.Max(0.1f, combo["hit"] - combo["last"]);
                // The aim point sits stopShort back from the target along the levelled
                // behind-to-target direction.
                MoveToward(target - KizunaMod.Kizuna.Level(target - behind, forward) * stopShort, dash);
                if (fixedAge >= nextAfterimage)
                {
                    // Scheduled from the current time, so a late tick delays the next afterimage
                    // instead of bunching them.
                    nextAfterimage = fixedAge + afterimageInterval;
                    Components.Afterimage.Spawn(gameObject, new Color(0.8f, 0.78f, 1f),
                                                new Color(0.02f, 0.01f, 0.04f, 0.6f), 0.3f);
                }
            }
            else Hold();
        }

        private void Swap(int k)
        {
            // Swap only shows effects and sound at two spots and does not move the body. The first
            // one starts from the zabuzaSide spot, each later one from the previous execution
            // spot, so the folds chain from spot to spot.
            Vector3 from = KizunaMod.Kizuna.Ground(k == 0
                ? Frame(combo["zabuzaSide"], -combo["standDistance"], 0f)
                : KizunaMod.KizunaCombos.ExecutionSpot(combo, target, forward, k - 1), 3f, 6f) + Vector3.up;
            Vector3 to = KizunaMod.KizunaCombos.ExecutionSpot(combo, target, forward, k) + Vector3.up;
            Fold(from, 1.1f); Fold(to, 1.1f);
            Util.PlaySound(SasukeSounds.swap, gameObject);
            RinneganEye.Flare(gameObject, 0.3f);
        }

        private void Last()
        {
            // the dash: from behind the target, aimed at her
            StepTo(behind, target - behind);
            // Set after the teleport so the next FixedUpdate starts the dash from behind.
            charging = true;
            PlayCrossfade("FullBody, Override", "ChidoriDash", 0.03f);
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            Transform chest = FindModelChild("Chest");
            // Without the Chest bone or the prefab the dash simply has no trail.
            if (chest != null && SasukeAssets.blackDashTrailPrefab != null)
            {
                trail = Object.Instantiate(SasukeAssets.blackDashTrailPrefab, chest);
                trail.transform.localPosition = Vector3.zero;
            }
        }

        private void Hit()
        {
            // Ends the dash before the strike so FixedUpdate goes back to holding him.
            charging = false;
            ReleaseTrail();
            PlayCrossfade("FullBody, Override", "ChidoriEnd", "Roll.playbackRate", 0.8f, 0.04f);
            ClearChidori();
            FinalStrike(Vector3.up * 800f, false);
            // the burst over the target and bolts from it to the ground around it
            Spawn(SasukeAssets.blackChidoriBurstEffect, target + Vector3.up, combo.radius * 0.5f);
            // Five bolts, 360 / 5 = 72 degrees apart starting at forward, each grounded 0.45 of
            // the combo radius out from the target.
            for (int i = 0; i < 5; i++)
            {
                Vector3 spot = KizunaMod.Kizuna.Ground(target + Quaternion.Euler(0f, 360f / 5f * i, 0f)
                    * forward * (combo.radius * 0.45f), 3f, 6f);
                Components.LightningBolt.Create(target + Vector3.up, spot + Vector3.up * 0.3f, 0.4f, 0.35f, true, true);
            }
            Shake(target, 4f, 0.4f, combo.radius * 4f);
        }

        private void ReleaseTrail()
        {
            if (trail == null) return;
            // Detached with its world position kept, so it stays where it was instead of following
            // him.
            trail.transform.SetParent(null, true);
            TrailRenderer lines = trail.GetComponent<TrailRenderer>();
            if (lines != null) lines.emitting = false;
            // Kept alive for the trail time plus 0.1 s so its last segments can fade; 0.5 s if it
            // has no TrailRenderer.
            Object.Destroy(trail, lines != null ? lines.time + 0.1f : 0.5f);
            trail = null;
        }

        public override void OnExit()
        {
            // Drops the trail if the state ends mid-dash; after Hit it is already null and this
            // does nothing.
            ReleaseTrail();
            base.OnExit();
        }
    }
}
