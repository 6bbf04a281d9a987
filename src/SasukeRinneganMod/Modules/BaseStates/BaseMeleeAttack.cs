/*
 * A melee swing state whose length scales down with attack speed. OnEnter builds one OverlapAttack
 * and starts the animation; FixedUpdate advances a private stopwatch, fires the attack through the
 * hit window and ends the state at the full duration. Each connect on the authority starts a hit
 * pause that freezes movement and animation without advancing the stopwatch, and OnExit undoes a
 * pause still running.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Modules.BaseStates
{
    // A melee swing: one OverlapAttack fired through its hit window, a short hit pause on each connect,
    // and an early exit that lets the next skill cut in once the swing is mostly done.
    public abstract class BaseMeleeAttack : BaseSkillState
    {
        /// <summary>
        /// Picks the animation, where 0 plays "Slash1", and is written to the network so other
        /// peers play the same swing.
        /// </summary>
        public int swingIndex;

        protected string hitboxGroupName = "SwordGroup";

        protected DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
        protected float damageCoefficient = 1f;
        protected float procCoefficient = 1f;
        protected float pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        /// <summary>
        /// Divided by attack speed in OnEnter; at 1 second and attack speed 2 the swing lasts 0.5
        /// seconds.
        /// </summary>
        protected float baseDuration = 1f;

        // fractions of the duration
        protected float attackStartPercentTime = 0.2f;
        /// <summary>
        /// With that 0.5 second swing the hitbox is live from 0.1 to 0.2 seconds, and skills can
        /// cut in from 0.3 seconds.
        /// </summary>
        protected float attackEndPercentTime = 0.4f;
        protected float earlyExitPercentTime = 0.6f;

        protected float hitStopDuration = 0.012f;
        protected float attackRecoil = 0.75f;
        protected float hitHopVelocity = 4f;

        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected string muzzleString = "SwingCenter";
        protected string playbackRateParam = "Slash.playbackRate";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        protected float duration;
        protected bool inHitPause;
        // the swing's own clock: it stands still during hit pause
        protected float stopwatch;

        /// <summary>
        /// Built once in OnEnter and fired repeatedly, so its own hit list carries across the whole
        /// window.
        /// </summary>
        private OverlapAttack attack;
        private bool hasFired;
        private bool hasHopped;
        private float hitPauseTimer;
        /// <summary>
        /// Velocity at the moment the pause began, put back when it ends so the swing resumes its
        /// motion.
        /// </summary>
        private Vector3 storedVelocity;
        private Animator animator;
        private float animatorSpeed = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            // Keeps the body facing the aim for half a second beyond the swing.
            StartAimMode(0.5f + duration, false);

            PlayAttackAnimation();

            attack = new OverlapAttack
            {
                damageType = damageType,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                impactSound = impactSound
            };
            // Subclasses adjust the attack here, after all the fields above are filled in.
            ModifyOverlapAttack(attack);
        }

        protected virtual void PlayAttackAnimation()
        {
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);
        }

        protected virtual void ModifyOverlapAttack(OverlapAttack attack)
        {
        }

        protected virtual void PlaySwingEffect()
        {
            EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, muzzleString, true);
        }

        // On every connect: the hit sound, one hop if airborne, and the hit pause.
        protected virtual void OnHitEnemyAuthority()
        {
            if (!string.IsNullOrEmpty(hitSoundString)) Util.PlaySound(hitSoundString, gameObject);

            // The hop happens at most once per swing, however many targets are hit.
            if (!hasHopped)
            {
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
                {
                    Vector3 velocity = characterMotor.velocity;
                    // Max keeps a faster upward speed rather than lowering it to the hop value.
                    velocity.y = Mathf.Max(velocity.y, hitHopVelocity);
                    characterMotor.velocity = velocity;
                }
                hasHopped = true;
            }

            // FixedUpdate returns early while paused, so the attack does not fire again until the
            // pause ends.
            if (!inHitPause && hitStopDuration > 0f)
            {
                storedVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                if (animator)
                {
                    animatorSpeed = animator.speed;
                    animator.speed = 0f;
                }
                // Scaled by attack speed: 0.012 seconds at speed 1.5 pauses for 0.008 seconds.
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void ExitHitPause()
        {
            inHitPause = false;
            hitPauseTimer = 0f;
            if (characterMotor) characterMotor.velocity = storedVelocity;
            if (animator) animator.speed = animatorSpeed;
        }

        private void EnterAttack()
        {
            hasFired = true;
            Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
            PlaySwingEffect();
            AddRecoil(-0.1f * attackRecoil, 0.1f * attackRecoil, -0.4f * attackRecoil, 0.4f * attackRecoil);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // While paused, velocity is zeroed every step and the stopwatch does not advance, so
            // the window and early exit are pushed back by the pause.
            if (inHitPause)
            {
                hitPauseTimer -= Time.fixedDeltaTime;
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                if (hitPauseTimer <= 0f) ExitHitPause();
                return;
            }

            stopwatch += Time.fixedDeltaTime;

            // fires every step of the window, and once even when a long step skipped the window whole;
            // the attack keeps its own hit list, so nobody is hit twice
            bool open = stopwatch >= duration * attackStartPercentTime;
            if (open && (stopwatch <= duration * attackEndPercentTime || !hasFired))
            {
                if (!hasFired) EnterAttack();
                // Only the authority fires, so hits are counted once rather than once per peer.
                if (isAuthority && attack != null && attack.Fire(null)) OnHitEnemyAuthority();
            }

            if (isAuthority && stopwatch >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Restores animator speed and velocity when the state is interrupted mid-pause;
            // otherwise the model could stay frozen.
            if (inHitPause) ExitHitPause();
            base.OnExit();
        }

        // Past the early exit any skill may cut in, the next swing included.
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Must be read back in the same order in OnDeserialize.
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}
