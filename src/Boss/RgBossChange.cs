/*
 * Runs the rival's transformation as a timed five-step sequence driven by fixedAge. OnEnter works
 * out the start point, the landing spot (home), a flat facing and the peak of the rise, all before
 * any step runs. Each FixedUpdate then branches on step, and Next records when the current step
 * began, so every step times itself from that moment. Swapping holds, then on the server moves the
 * player side in front of home. Rising and Forming place the feet along the way up, Descending
 * follows a leap planned to home, and Landed waits before Finish starts phase two. Without an
 * arena pool, the swap is skipped and home is just ahead of the rival.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    /// <summary>The change into the Perfect Susanoo: the players are swapped down in front of the
    /// giant, the rival rises, forms the Susanoo in the air, leaps down to land facing them, and
    /// then the rival brain moves on to phase two.</summary>
    public class RgBossChange : RgBossState
    {
        private enum Step { Swapping, Rising, Forming, Descending, Landed }
        private Step step;
        private float stepAt;

        private Vector3 from;
        private Vector3 high;
        private Vector3 home;
        private Vector3 facing;
        /// <summary>
        /// Planned in Descend and read only while step is Descending, so it is set before that
        /// branch first uses it.
        /// </summary>
        private KizunaLeap down;
        private bool pool;
        /// <summary>
        /// Landed keeps ticking until the state changes, so this keeps Finish and PhaseTwo to a
        /// single call.
        /// </summary>
        private bool finished;

        public override void OnEnter()
        {
            base.OnEnter();
            KizunaArena arena = KizunaArena.current;
            // True only when an arena exists and has a positive poolRadius. Every arena-specific
            // branch below depends on it, and that includes the null-free use of arena inside
            // SwapEveryone.
            pool = arena != null && arena.poolRadius > 0f;
            from = characterBody.footPosition;
            facing = pool ? arena.poolFacing : Forward;
            // Facing is flattened to the ground plane. If almost nothing is left (squared length
            // at most 0.01), world forward is used instead, so the fan rotations and the camera
            // offset always get a unit horizontal direction.
            facing.y = 0f;
            facing = facing.sqrMagnitude > 0.01f ? facing.normalized : Vector3.forward;
            home = pool
                ? RgStrike.Ground(arena.poolGiant + arena.poolFacing * RinneganBossValues.homeAhead, 10f, 30f)
                : RgStrike.Ground(from + Forward * 10f, 6f, 30f);
            // The arena lip is used only with a pool and a nonzero lip. Otherwise the rise goes
            // straight up from where the rival stood.
            Vector3 top = pool && arena.lip != Vector3.zero ? arena.lip : from;
            high = (pool ? top : from) + Vector3.up * RinneganBossValues.changeRiseHeight;

            step = Step.Swapping;
            RinneganEye.Flare(gameObject, 2f);
            Util.PlaySound(SasukeSounds.swap, gameObject);
            PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.2f, 0.08f);
            Say(SasukeVoiceLines.Susanoo, 1f, true);
            // On the server, any existing rocks and the wrapped and down buffs are removed, so
            // none of them carry into the Susanoo phase.
            if (NetworkServer.active)
            {
                RgRock.ClearAll();
                RinneganBoss.Set(characterBody, RinneganBoss.wrappedBuff, false);
                RinneganBoss.Set(characterBody, RinneganBoss.downBuff, false);
            }
            // With a pool, the cinematic runs longer and is given a camera point ahead of and
            // above home. Without one, it runs 4.5 seconds with no point given.
            if (pool)
                KizunaBossCinematic.Play(characterBody, KizunaBossCinematic.Kind.Change,
                    6.1f, home + facing * RinneganBossValues.changeCameraAhead + Vector3.up * RinneganBossValues.changeCameraUp);
            else
                KizunaBossCinematic.Play(characterBody, KizunaBossCinematic.Kind.Change, 4.5f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float gap = fixedAge - stepAt;
            switch (step)
            {
                case Step.Swapping:
                    Hold();
                    if (gap >= RinneganBossValues.changeSwap)
                    {
                        // The swap happens only on the server and only with a pool, while every
                        // peer still advances to Rising.
                        if (NetworkServer.active && pool) SwapEveryone();
                        Next(Step.Rising);
                        Play("Arrive", RinneganBossValues.changeRise, 0.1f, "BufferEmpty");
                        // On the authority the motor is forced off the ground briefly as the rise
                        // begins.
                        if (isAuthority && characterMotor)
                        { characterMotor.Motor.ForceUnground(0.2f); }
                    }
                    break;
                case Step.Rising:
                    // SmoothStep eases the climb in and out: at a quarter of changeRise the feet
                    // are 0.15625 of the way up, and at half they are 0.5. It clamps at 1, so the
                    // feet rest at high on the tick Form is called.
                    PlaceFeet(Vector3.Lerp(from, high, Mathf.SmoothStep(0f, 1f, gap / RinneganBossValues.changeRise)));
                    if (gap >= RinneganBossValues.changeRise) Form();
                    break;
                case Step.Forming:
                    PlaceFeet(high);
                    if (gap >= RinneganBossValues.changeForm) Descend();
                    break;
                case Step.Descending:
                    // Clamped so the leap position never runs past its end, and Land fires on the
                    // first tick that t reaches 1.
                    float t = Mathf.Clamp01(gap / down.Duration);
                    PlaceFeet(down.At(t));
                    if (t >= 1f) Land();
                    break;
                case Step.Landed:
                    Hold();
                    if (!finished && gap >= RinneganBossValues.changeAfter) Finish();
                    break;
            }
        }

        private void Next(Step next) { step = next; stepAt = fixedAge; }

        /// <summary>Every player body on the foe team, and every foe whose owner is a player, is
        /// teleported in a fan in front of the giant's landing spot, and the duel moves there.</summary>
        private void SwapEveryone()
        {
            KizunaArena arena = KizunaArena.current;
            TeamIndex team = Team;
            // Collects the bodies to move first, so the fan spread below can be based on the final
            // count.
            System.Collections.Generic.List<CharacterBody> won = new System.Collections.Generic.List<CharacterBody>();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!RgStrike.Foe(body, team)) continue;
                CharacterMaster mine = body.master;
                CharacterMaster owner = mine && mine.minionOwnership ? mine.minionOwnership.ownerMaster : null;
                // Keeps player-controlled bodies and minions whose owner master has a player
                // controller. Other foes stay where they are.
                if (body.isPlayerControlled || (owner && owner.playerCharacterMasterController)) won.Add(body);
            }
            for (int i = 0; i < won.Count; i++)
            {
                // Spreads the bodies evenly across the fan: with three bodies and a
                // poolSpreadAngle of 30 they get -30, 0 and 30 degrees. A single body gets 0,
                // which also avoids dividing by a count of zero.
                float spread = won.Count > 1 ? Mathf.Lerp(-RinneganBossValues.poolSpreadAngle, RinneganBossValues.poolSpreadAngle, (float)i / (won.Count - 1)) : 0f;
                // Each spot is poolSpread units out from home along the rotated facing, then
                // grounded.
                Vector3 spot = RgStrike.Ground(home + Quaternion.AngleAxis(spread, Vector3.up)
                    * facing * RinneganBossValues.poolSpread, 15f, 30f);
                if (SasukeAssets.swapEffect)
                {
                    EffectManager.SpawnEffect(SasukeAssets.swapEffect,
                        new EffectData { origin = won[i].corePosition, scale = 2f }, true);
                    EffectManager.SpawnEffect(SasukeAssets.swapEffect,
                        new EffectData { origin = spot + Vector3.up, scale = 2f }, true);
                }
                TeleportHelper.TeleportBody(won[i], spot);
            }
            // The duel centre goes 1.4 times as far out along facing as the players, which puts it
            // past them.
            arena.MoveDuel(RgStrike.Ground(home + facing * RinneganBossValues.poolSpread * 1.4f, 15f, 30f));
            Log.Info($"the Rinnegan rival's Perfect Susanoo: {won.Count} swapped down to the pool");
        }

        private void Form()
        {
            Next(Step.Forming);
            RinneganBossLook.ShowNow(gameObject, true);
            // The buff is set on the server at the moment the form appears. OnExit sets it again
            // if the state ends before this runs.
            if (NetworkServer.active) RinneganBoss.Set(characterBody, RinneganBoss.susanooBuff, true);
            if (characterDirection) characterDirection.forward = facing;
            Play("SusEnter", 2.3f, 0.05f, "Awaken");
            Fx(SasukeAssets.susanooImpactEffect, characterBody.corePosition, 14f, false);
            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
            Say(SasukeVoiceLines.Susanoo, 1f, true);
            RgStrike.Shake(characterBody.corePosition, 3f, 0.6f, 150f);
        }

        private void Descend()
        {
            Next(Step.Descending);
            // The leap starts from the current feet, which are at high after Forming, and ends at
            // home.
            down = KizunaLeap.Plan(characterBody.footPosition, home, 40f, 1.6f, 2.2f, 4f);
            Play("SusDash", down.Duration, 0.1f, "SusEnter");
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
        }

        private void Land()
        {
            Next(Step.Landed);
            PlaceFeet(home);
            if (characterDirection) characterDirection.forward = facing;
            Release(0.3f);
            Fx(SasukeAssets.susanooSlamEffect, home, 14f, false);
            Fx(SasukeAssets.susanooImpactEffect, home + Vector3.up * 4f, 10f, false);
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            // The cinematic stops on landing. OnExit stops it again in case the state ends before
            // the landing.
            KizunaBossCinematic.Stop(characterBody);
            KizunaArena.current?.Tremble(1.5f);
            RgStrike.Shake(home, 4f, 0.7f, 150f);
        }

        private void Finish()
        {
            finished = true;
            if (NetworkServer.active)
            {
                KizunaRivalBoss brain = GetComponent<KizunaRivalBoss>();
                if (brain) brain.PhaseTwo();
            }
            if (isAuthority) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            KizunaBossCinematic.Stop(characterBody);
            // If the state ends before Form ran, the server still grants the Susanoo buff. The
            // IsSusanoo check keeps it from being set when it is already present.
            if (NetworkServer.active && !RinneganBoss.IsSusanoo(characterBody))
                RinneganBoss.Set(characterBody, RinneganBoss.susanooBuff, true);
            Release(0.2f);
            base.OnExit();
        }
        /// <summary>
        /// Only a Death-priority state can interrupt the change.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
    }
}
