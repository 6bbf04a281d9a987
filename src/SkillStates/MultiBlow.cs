using RoR2;
using RoR2.Audio;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Modules.BaseStates;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
    // a melee swing with one or more hit windows; each later window is its own attack
    public abstract class MultiBlow : BaseMeleeAttack
    {
        protected float[] windowStarts = new float[0];
        protected float[] windowEnds = new float[0];
        protected float[] windowDamage = new float[0];
        protected bool current = true;
        protected bool dark;
        protected bool fire;
        // per-window slash VFX: false = none, true = slash with a slanted fallback, null = slash only
        protected bool?[] windowCuts;
        protected bool slashes = true;

        /// <summary>
        /// Resets fire on every enter and turns the current mark back on.
        /// </summary>
        protected void Natured(DamageTypeCombo type)
        {
            fire = false;
            current = true;
            damageType = type;
        }

        private OverlapAttack[] extra;
        private bool[] entered;
        private bool[] fired;
        private float[] slashSince;
        private int[] slashTries;

        public override void OnEnter()
        {
            // the state enter sets base window timing; override it with our own
            if (windowStarts.Length > 0)
            {
                // Must be set before base.OnEnter, which reads these to schedule the main attack.
                // With no windows the base values stand.
                attackStartPercentTime = windowStarts[0];
                attackEndPercentTime = windowEnds[0];
                damageCoefficient = windowDamage[0];
            }
            base.OnEnter();

            // Window 0 is the main attack, so only the rest need their own OverlapAttack; an empty
            // table gives zero extras, never a negative size.
            int extraCount = Mathf.Max(0, windowStarts.Length - 1);
            extra = new OverlapAttack[extraCount];
            entered = new bool[extraCount];
            fired = new bool[extraCount];
            // each later blow is its own OverlapAttack so its hit window
            // fires independently; authority owns damage
            if (isAuthority)
            {
                // Each extra rolls its own crit, so blows in one swing can crit independently.
                for (int i = 0; i < extraCount; i++)
                {
                    OverlapAttack blow = new OverlapAttack
                    {
                        damageType = damageType,
                        attacker = base.gameObject,
                        inflictor = base.gameObject,
                        teamIndex = GetTeam(),
                        damage = windowDamage[i + 1] * damageStat,
                        procCoefficient = procCoefficient,
                        hitEffectPrefab = hitEffectPrefab,
                        forceVector = bonusForce,
                        pushAwayForce = pushForce,
                        hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                        isCrit = RollCrit(),
                        impactSound = impactSound
                    };
                    Mark(blow);
                    extra[i] = blow;
                }
            }

            // vertical slashes are built during the state update
            slashSince = new float[windowStarts.Length];
            slashTries = new int[windowStarts.Length];

            // current and aura cover the whole swing (through recovery) and run long, so
            // they outlive a queued next blow
            float lastEnd = windowEnds.Length > 0 ? windowEnds.Max() : attackEndPercentTime;
            BladeTrail.Emit(base.gameObject, duration * (lastEnd + 0.08f) + 0.1f, dark);
            if (!dark)
            {
                BladeCurrent.Keep(base.gameObject, duration + 0.8f);
                BladeTrail.Hold(base.gameObject, duration + 0.12f + 0.1f);
            }
        }

        // the main attack carries the current mark too
        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);
            Mark(attack);
        }

        private void Mark(OverlapAttack attack)
        {
            if (current) SasukeDamage.MarkCurrent(attack);
        }

        protected override void PlaySwingEffect()
        {
            if (swingEffectPrefab)
            {
                base.PlaySwingEffect();
            }
        }

        // builds each window's slash the moment its legs are drawn, independent of
        // the per-blow extra fires below
        private void Slashes()
        {
            // Dark swings draw no slashes. slashSince is null until OnEnter has run.
            if (!slashes || dark || slashSince == null) return;
            for (int i = 0; i < windowStarts.Length; i++)
            {
                // Windows beyond the cut table count as null, meaning slash with no fallback.
                var cut = windowCuts != null && i < windowCuts.Length ? windowCuts[i] : null;
                if (cut == false) continue;
                float windowOpen = duration * windowStarts[i];
                float windowClose = duration * windowEnds[i];
                // A window gets at most two slash attempts: one from its midpoint on (tries
                // becomes 1), one once the window has closed (tries becomes 2). A successful spawn
                // jumps straight to 2 so nothing repeats.
                if (stopwatch < windowOpen || slashTries[i] >= 2) continue; // tries: during, then just past the window
                // Backdates the draw time to when the window actually opened, plus 30 ms, so a
                // late first check after hit pause or a long frame still times the slash from its
                // true start. Zero means not yet recorded.
                if (slashSince[i] <= 0) slashSince[i] = Time.time - (stopwatch - windowOpen) - 0.03f;  // legs are drawn

                bool past = stopwatch >= windowClose;
                // The first attempt waits for the window's midpoint. Example: window 0.2 to 0.38
                // at duration 1 tries from 0.29 s.
                if (past || stopwatch >= (windowOpen + windowClose) / 2)
                {
                    slashTries[i] = past ? 2 : 1;
                    Vector3 aim = characterDirection ? characterDirection.forward : transform.forward;
                    // The slanted fallback is only tried on the final, past-the-window attempt and
                    // only for windows marked true; null windows never get it.
                    if (SlashArc.Spawn(base.gameObject, characterBody.corePosition, aim, slashSince[i], fire)) slashTries[i] = 2; // done for good
                    else if (past && cut == true) SlashArc.SpawnSlanted(characterBody.corePosition, aim, fire, i);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Slashes and extra blows are frozen during hit pause, just as the stopwatch is.
            if (!inHitPause) Slashes();
            if (extra == null || inHitPause) return;

            // play each later blow's swing sound/effect once, then let its
            // own OverlapAttack fire during its window so it hits on its own timing
            for (int i = 0; i < extra.Length; i++)
            {
                // Extra blow i belongs to window i + 1; window 0 is driven by the base melee
                // attack.
                if (stopwatch < duration * windowStarts[i + 1]) continue;

                if (!entered[i])
                {
                    entered[i] = true;
                    Util.PlayAttackSpeedSound(swingSoundString, base.gameObject, attackSpeedStat);
                    PlaySwingEffect();
                }

                // Fires every frame while the window is open, and once more even if the state
                // first reaches it after the window closed, so a late frame never skips the blow
                // entirely. The OverlapAttack keeps its own hit list, so refiring does not rehit
                // the same target.
                if (extra[i] != null && (stopwatch <= duration * windowEnds[i + 1] || !fired[i]))
                {
                    fired[i] = true;
                    if (extra[i].Fire(null))
                    {
                        OnHitEnemyAuthority();
                    }
                }
            }
        }

        public override void OnExit()
        {
            // cancelled swings (the move, dodge) keep their legs: one unfinished
            // part still completes the vertical of the slash it was drawn toward
            if (slashes && !dark && slashSince != null && characterBody)
            {
                Vector3 aim = characterDirection ? characterDirection.forward : transform.forward;
                for (int i = 0; i < windowStarts.Length; i++)
                {
                    // Only windows marked true, or every window when no cut table is set, are
                    // completed on exit; false and null windows are skipped here.
                    if (windowCuts != null && i < windowCuts.Length && windowCuts[i] != true) continue;
                    // Skips windows already finished and windows whose start was never reached.
                    if (slashTries[i] >= 2 || slashSince[i] <= 0) continue;
                    // Set before spawning so a second exit path cannot spawn the same slash twice.
                    slashTries[i] = 2;
                    if (!SlashArc.Spawn(base.gameObject, characterBody.corePosition, aim, slashSince[i], fire)
                        && windowCuts != null) SlashArc.SpawnSlanted(characterBody.corePosition, aim, fire, i);
                }
            }
            BladeTrail.Stop(base.gameObject);
            if (!dark) BladeTrail.Hold(base.gameObject, 0.19999999f);
            base.OnExit();
        }
    }

    // Kusanagi's ground combo: four steps, forward motion is an impulse via the
    // CharacterMotor spread over the opening of the swing
    public class Kusanagi : MultiBlow
    {
        private static readonly string[] states = { "Kusanagi1", "Kusanagi2", "Kusanagi3", "Kusanagi4" };

        /// <summary>
        /// Lets each frame add only the missing part of the lunge, so the total never exceeds the
        /// step distance.
        /// </summary>
        private float stepped;             // root-motion distance already contributed
        /// <summary>
        /// Steps beyond the fourth replay the fourth's tables.
        /// </summary>
        private int step => Mathf.Clamp(swingIndex, 0, 3);

        // hit windows per step, in animation time
        private static readonly float[][] starts = {
            new[] { 0.02f, 0.2f }, new[] { 0.22f, 0.4f, 0.5f }, new[] { 0.02f, 0.27f }, new[] { 0.34f }
        };
        private static readonly float[][] ends = {
            new[] { 0.16f, 0.38f }, new[] { 0.34f, 0.5f, 0.64f }, new[] { 0.16f, 0.46f }, new[] { 0.56f }
        };
        private static readonly float[] earlyExits = { 0.6f, 0.72f, 0.7f, 0.75f };
        private static readonly bool?[][] cuts = {
            new bool?[] { false, false }, new bool?[] { true, true, true }, new bool?[] { true, true }, new bool?[] { true }
        };

        public override void OnEnter()
        {
            hitboxGroupName = step == 0 ? "KusanagiGroup" : "KusanagiWideGroup";
            Natured(DamageTypeCombo.GenericPrimary);
            windowStarts = starts[step];
            windowEnds = ends[step];
            windowCuts = cuts[step];
            windowDamage = Damage(step);
            procCoefficient = 1f;
            pushForce = 300f;
            bonusForce = Vector3.zero;
            baseDuration = SasukeStaticValues.kusanagiDurations[step];
            earlyExitPercentTime = earlyExits[step];
            hitStopDuration = 0.04f;
            attackRecoil = 0.4f;
            hitHopVelocity = 4f;
            swingSoundString = SasukeSounds.kusanagiSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;   // the held blue blade and trail are the swing
            hitEffectPrefab = SasukeAssets.hitSparkEffect;
            impactSound = SasukeAssets.kusanagiHitSound ? SasukeAssets.kusanagiHitSound.index : NetworkSoundEventIndex.Invalid;
            playbackRateParam = "Roll.playbackRate";
            base.OnEnter();

            if (NetworkServer.active)
            {
                // Server only, because buffs are added on the server. The slow lasts until the
                // early exit point.
                characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, duration * earlyExitPercentTime);
            }

            StormVoice.Say(base.gameObject, SasukeVoiceLines.Grunt, 0.3f, false);
        }

        // per-step damage profile
        private static float[] Damage(int step)
        {
            switch (step)
            {
                case 0: return new[] { 0.8f, 0.8f };     // light: two complete blows
                case 1: return new[] { 0.85f, 0.85f, 1f };  // medium: three, the last weighted
                case 2: return new[] { 1.2f, 1.2f };     // heavy: two windows of the blow
                default: return new[] { 1.9f };
            }
        }

        protected override void PlayAttackAnimation()
        {
            PlayCrossfade("FullBody, Override", states[step], "Roll.playbackRate", duration, 0.05f);
        }

        // the step's lunge distance is spread over the swing up to just past its first window
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor || inHitPause) return;
            // The lunge ends 10% of the swing after the first window opens, and never spans less
            // than 10% of the duration. Example: start 0.22 at duration 0.6 gives 0.6 × 0.32 =
            // 0.192 s.
            float span = duration * Mathf.Max(0.1f, attackStartPercentTime + 0.1f);
            // Example: step distance 3 at half the span gives 1.5, so that frame adds 1.5 −
            // stepped.
            float want = SasukeStaticValues.kusanagiSteps[step] * Mathf.Clamp01(stopwatch / span);
            if (want <= stepped) return;

            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            // Flattened so the lunge never lifts or sinks the body; a straight up or down facing
            // normalizes to zero and adds nothing.
            forward.y = 0f;
            characterMotor.rootMotion += forward.normalized * (want - stepped);
            stepped = want;
        }
    }

    // the finisher: four blows in the wide hit volume, a strong push along the aim,
    // and a forward lunge over the opening of the swing
    public class KusanagiFinisher : MultiBlow
    {
        private static readonly float[] starts = { 0.07f, 0.17f, 0.29f, 0.58f };
        private static readonly float[] ends = { 0.14f, 0.26f, 0.38f, 0.72f };

        private float stepped;

        public override void OnEnter()
        {
            hitboxGroupName = "KusanagiWideGroup";
            Natured(DamageTypeCombo.GenericPrimary);
            windowStarts = starts;
            windowEnds = ends;
            windowCuts = new bool?[] { true, true, true, true };
            windowDamage = new[] { 0.8f, 0.8f, 0.8f, 3.3f };   // heavier only at the end
            procCoefficient = 1f;
            pushForce = 0f;
            Vector3 aim = characterDirection ? characterDirection.forward : transform.forward;
            aim.y = 0f;
            // A near-vertical aim falls back to world forward so the push always has 800 force.
            bonusForce = (aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector3.forward) * 800f;
            // Index 4 holds the finisher's entries in the same tables as the four combo steps.
            baseDuration = SasukeStaticValues.kusanagiDurations[4];
            earlyExitPercentTime = 0.8f;
            hitStopDuration = 0.05f;
            attackRecoil = 0.6f;
            hitHopVelocity = 4f;
            swingSoundString = SasukeSounds.kusanagiSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SasukeAssets.hitSparkEffect;
            impactSound = SasukeAssets.kusanagiHitSound ? SasukeAssets.kusanagiHitSound.index : NetworkSoundEventIndex.Invalid;
            playbackRateParam = "Roll.playbackRate";
            base.OnEnter();

            if (NetworkServer.active)
            {
                characterBody.AddTimedBuff(SasukeBuffs.slowedBuff, duration * earlyExitPercentTime);
            }

            StormVoice.Say(base.gameObject, SasukeVoiceLines.Finisher, 0.5f, true);
        }

        protected override void PlayAttackAnimation()
        {
            PlayCrossfade("FullBody, Override", "KusanagiFinisher", "Roll.playbackRate", duration, 0.05f);
        }

        // as the single swing, the finisher moves along the aimed direction,
        // spread over the first 35% of the swing
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor || inHitPause) return;
            // Example: duration 1 with distance 4 moves 2 units by 0.175 s and all 4 by 0.35 s.
            float span = duration * 0.35f;
            float want = SasukeStaticValues.kusanagiSteps[4] * Mathf.Clamp01(stopwatch / span);
            if (want <= stepped) return;

            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            forward.y = 0f;
            characterMotor.rootMotion += forward.normalized * (want - stepped);
            stepped = want;
        }
    }

    // the air combo: a lunge toward an enemy near the aim, then the swing; in the air
    // the player hangs instead of falling while the chain keeps striking
    public class AirKusanagi : MultiBlow
    {
        private static readonly string[] states = { "AirKusanagi1", "AirKusanagi2", "AirKusanagi3" };

        private static readonly float[][] starts = {
            new[] { 0.12f, 0.25f }, new[] { 0.2f, 0.43f }, new[] { 0.08f, 0.35f }
        };
        private static readonly float[][] ends = {
            new[] { 0.24f, 0.36f }, new[] { 0.32f, 0.58f }, new[] { 0.2f, 0.48f }
        };
        private static readonly float[] earlyExits = { 0.6f, 0.7f, 0.65f };
        private static readonly bool?[][] cuts = {
            new bool?[] { true, true }, new bool?[] { true, true }, new bool?[] { true, true }
        };

        public int blow;

        private Vector3 lunge;
        private AirChain chain;  // player-side chain membership

        public override void OnEnter()
        {
            // Clamped before any table lookup because blow is public and set from outside or from
            // the network.
            blow = Mathf.Clamp(blow, 0, 2);
            if (isAuthority)
            {
                // Computed only on authority, where movement is applied; clients keep a zero
                // lunge.
                lunge = AirFollow.Lunge(characterBody, GetAimRay(), GetTeam(), 10f, 25f, 2f, 5f);
                chain = AirChain.Get(base.gameObject);
            }
            hitboxGroupName = "KusanagiWideGroup";
            Natured(DamageTypeCombo.GenericPrimary);
            windowStarts = starts[blow];
            windowEnds = ends[blow];
            windowCuts = cuts[blow];
            windowDamage = blow == 0 ? new[] { 0.9f, 0.9f } : blow == 1 ? new[] { 1f, 1f } : new[] { 0.9f, 1.5f };
            procCoefficient = 1f;
            pushForce = 250f;
            bonusForce = Vector3.zero;
            baseDuration = SasukeStaticValues.airDurations[blow];
            earlyExitPercentTime = earlyExits[blow];
            hitStopDuration = 0.04f;
            attackRecoil = 0.4f;
            hitHopVelocity = 6f;
            swingSoundString = SasukeSounds.kusanagiSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SasukeAssets.hitSparkEffect;
            impactSound = SasukeAssets.kusanagiHitSound ? SasukeAssets.kusanagiHitSound.index : NetworkSoundEventIndex.Invalid;
            playbackRateParam = "Roll.playbackRate";
            base.OnEnter();

            StormVoice.Say(base.gameObject, SasukeVoiceLines.Grunt, 0.25f, false);
        }

        protected override void PlayAttackAnimation()
        {
            PlayCrossfade("FullBody, Override", states[blow], "Roll.playbackRate", duration, 0.06f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            AirHold.Update(isAuthority, characterMotor, lunge, chain, stopwatch, duration, inHitPause);
        }

        // any strike keeps the air chain holding
        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            if (chain) chain.Struck();
        }

        // ship the blow number so the client runs the same window table
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Must mirror OnDeserialize's order and type: one Int32 after the base data.
            writer.Write(blow);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            blow = reader.ReadInt32();
        }
    }

    // the aerial hold: the lunge is spread over the first 30% of the swing without falling,
    // afterwards the fall is capped only while the chain is striking
    internal static class AirHold
    {
        public static void Update(bool authority, CharacterMotor motor, Vector3 lunge,
            AirChain chain, float stopwatch, float duration, bool inHitPause)
        {
            // Grounded or paused bodies are left to normal movement.
            if (!authority || !motor || motor.isGrounded || inHitPause) return;
            float bound = duration * 0.3f;
            bool lunging = lunge != Vector3.zero && stopwatch < bound;
            if (lunging)
            {
                // Each fixed step adds its share of the lunge, so the full vector is applied over
                // the first 30% of the swing.
                motor.rootMotion += lunge * (Time.fixedDeltaTime / bound);
            }
            else if (!(chain && chain.Striking(0.6f)))
            {
                return;
            }
            Vector3 velocity = motor.velocity;
            // While lunging any fall is cancelled; afterwards, while the chain is striking, the
            // fall is capped at 2 units per second.
            velocity.y = Mathf.Max(velocity.y, lunging ? 0f : -2f);
            motor.velocity = velocity;
        }
    }

    // the attack impulse's follow-toward-target: the enemy closest to the aim within
    // the aiming cone and range, closing minus the standoff and capped at the max distance
    // (zero for no target)
    internal static class AirFollow
    {
        public static Vector3 Lunge(CharacterBody body, Ray aim, TeamIndex team,
            float range, float angle, float stop, float max)
        {
            if (!body) return Vector3.zero;
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range,
                maxAngleFilter = angle
            };
            search.RefreshCandidates();
            // The caster is filtered out so it can never be its own target.
            search.FilterOutGameObject(body.gameObject);
            HurtBox target = search.GetResults().FirstOrDefault();
            if (!target) return Vector3.zero;
            Vector3 toward = target.transform.position - body.corePosition;
            float distance = toward.magnitude;
            // A target right at the core gives no usable direction, so there is no lunge.
            if (distance < 0.01f) return Vector3.zero;
            // Example: 8 units away with standoff 2 and cap 5 gives 5; 3 units away gives 1;
            // within 2 units gives 0.
            return (toward / distance) * Mathf.Clamp(distance - stop, 0f, max);
        }
    }

    // a dive to the ground along the aimed direction with a blast where it lands
    public class KusanagiDive : BaseSkillState
    {
        private const float startDuration = 0.2f;
        private const float landDuration = 0.45f;
        private const float minimumRecover = 0.15f;
        private const float contactRadius = 1.8f;

        private Vector3 direction;
        private bool diving;
        private bool landed;
        private float landAge;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                // a steep fall along the aimed direction flattened onto level
                Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
                forward.y = 0f;
                // Adding a horizontal weight of 0.45 to straight down gives a steep dive of about
                // 24° from vertical.
                direction = (forward.normalized * 0.45f + Vector3.down).normalized;

                // Authority ends any running combo before the dive.
                SkillCancel.CancelCombo(base.gameObject);
            }

            PlayCrossfade("FullBody, Override", "DiveStart", "Roll.playbackRate", startDuration, 0.05f);
            RoR2.Util.PlaySound(SasukeSounds.bladeCrackle, base.gameObject);
            StormVoice.Say(base.gameObject, SasukeVoiceLines.Dive, 1.0f, true);
            BladeCurrent.Keep(base.gameObject, 3f);
            BladeTrail.Emit(base.gameObject, 3f, false);
            BladeTrail.Hold(base.gameObject, 3f);   // the aura through the descent too
            LaunchFlight.Begin(characterBody, true);
            StartAimMode(1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (landed)
            {
                landAge += Time.fixedDeltaTime;
                // Recovery ends at landDuration, or earlier once minimumRecover has passed and
                // another skill is requested.
                if (isAuthority && (landAge >= landDuration
                    || (landAge >= minimumRecover && SkillCancel.Requested(skillLocator, inputBank, true))))
                    outer.SetNextStateToMain();   // the recovery is cancellable into any move
                return;
            }

            if (!diving && fixedAge >= startDuration)
            {
                diving = true;
                PlayCrossfade("FullBody, Override", "DiveFall", 0.05f);
            }

            bool grounded = characterMotor && characterMotor.isGrounded;

            // non-authority clients only play the landing visuals on ground contact
            if (!isAuthority)
            {
                // Clients never run Land; they only show the landing visuals when their own motor
                // reports ground contact.
                if (diving && grounded) LandVisuals();
                return;
            }

            if (!characterMotor) return;
            if (!diving)
            {
                // a brief lift before the dive
                characterMotor.velocity = Vector3.up * 1.5f;
            }
            else
            {
                characterMotor.velocity = direction * 38f;
                // The 0.25 s guard keeps the starting ground contact from triggering a landing at
                // once. An enemy near the feet lands early, and 2.5 s forces a landing if the
                // ground is never reached.
                if ((grounded && fixedAge > 0.25f) || Targets.EnemyNear(base.gameObject, GetTeam(), characterBody.footPosition, contactRadius) || fixedAge > 2.5f)
                    Land();
            }
        }

        // one blast at the player's feet, knockback straight up plus a
        // push away from the landing point
        private void Land()
        {
            Vector3 point = characterBody.footPosition;
            characterMotor.velocity = Vector3.zero;

            BlastAttack blast = new BlastAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = 5f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 3.3f * damageStat,
                baseForce = 800f,
                bonusForce = Vector3.up * 400f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary,
                procCoefficient = 1f
            };
            // Marked before Fire so the blast carries the current mark.
            SasukeDamage.MarkCurrent(blast);
            blast.Fire();

            if (SasukeAssets.susanooImpactEffect)
            {
                EffectManager.SpawnEffect(SasukeAssets.susanooImpactEffect, new EffectData
                {
                    origin = point,
                    scale = 5f
                }, true);
            }
            if (SasukeAssets.bladeLightningHitSound)
            {
                EffectManager.SimpleSoundEffect(SasukeAssets.bladeLightningHitSound.index, point, true);
            }
            ShakeEmitter.CreateSimpleShakeEmitter(point, new Wave
            {
                amplitude = 2.5f,
                frequency = 25f,
                cycleOffset = 0f
            }, 0.3f, 25f, true);

            LandVisuals();
        }

        // the landing visuals: stop the trail and play the landing animation once
        private void LandVisuals()
        {
            // Guards the double call on authority, where both Land and a grounded check can reach
            // this.
            if (landed) return;
            landed = true;
            BladeTrail.Stop(base.gameObject);
            PlayCrossfade("FullBody, Override", "DiveLand", "Roll.playbackRate", 0.9f, 0.04f);
        }

        public override void OnExit()
        {
            // Clears the dive animation when the state ends before landing.
            if (!landed) PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            BladeTrail.Stop(base.gameObject);
            BladeTrail.Hold(base.gameObject, 0.1f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only the skill priority can interrupt the dive in the air; after landing anything
            // can.
            return landed ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The server and clients share the authority's dive direction; this must match
            // OnDeserialize.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}
