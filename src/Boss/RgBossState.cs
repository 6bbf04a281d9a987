/*
 * Provides the boss's main state and the shared base of his attack states. When the Susanoo check
 * passes, RgBossMain walks the boss back toward the brain's home point and drives the walk
 * animation from how far he actually moved; RgSusState.TurnAfter keeps him turning. RgBossState
 * carries the serialized target and helpers that the attack states call from FixedUpdate:
 * animation, facing, holding still, placing the feet, choosing a landing spot beside a point,
 * voice, health share and effects. The motor helpers act only on the authority, while each peer
 * plays the animation and the local effects itself.
 */
using EntityStates;
using KinematicCharacterController;
using KizunaMod;
using RoR2;
using RoR2.Audio;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    public class RgBossMain : global::EntityStates.GenericCharacterMain
    {
        RinneganBossBrain brain;
        Vector3 lastFeet;
        Vector3 going;

        public override void OnEnter()
        {
            base.OnEnter();
            brain = GetComponent<RinneganBossBrain>();
            lastFeet = transform.position;
        }

        public override void GatherInputs()
        {
            base.GatherInputs();

            if (!RinneganBoss.IsSusanoo(characterBody) || !brain)
            {
                return;
            }

            // It walks home.
            Vector3 gap = RgStrike.Flat(brain.Home - characterBody.footPosition);
            // Steers toward home only while farther than homeRadius on the ground plane, and
            // stands once inside it.
            moveVector = gap.magnitude > RinneganBossValues.homeRadius ? gap.normalized : Vector3.zero;
        }

        // Only the animator's copy of the input is faked.
        public override void UpdateAnimationParameters()
        {
            Vector3 feet = transform.position;
            // Actual ground speed in units per second from this frame's change in position;
            // lastFeet is updated on both paths, so entering the Susanoo branch starts from a
            // fresh sample.
            Vector3 moved = RgStrike.Flat(feet - lastFeet) / Mathf.Max(0.001f, Time.deltaTime);
            lastFeet = feet;

            if (!RinneganBoss.IsSusanoo(characterBody) || !inputBank)
            {
                base.UpdateAnimationParameters();
                return;
            }

            // Exponential smoothing: at 60 frames a second the factor is about 0.18, so spikes in
            // measured speed fade over several frames.
            going = Vector3.Lerp(going, moved, 1f - Mathf.Exp(-12f * Time.deltaTime));

            Vector3 input = inputBank.moveVector;
            // The base method reads inputBank.moveVector, so it is swapped for a walk-or-stand
            // direction taken from the smoothed speed and restored right after, leaving the real
            // input as it was.
            inputBank.moveVector = going.magnitude > RinneganBossValues.walkingSpeed ? going.normalized : Vector3.zero;
            base.UpdateAnimationParameters();
            inputBank.moveVector = input;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            RgSusState.TurnAfter(isAuthority, characterBody, brain);
        }
    }

    public abstract class RgBossState : BaseState
    {
        // ---- Snapshot ---------------------------------------------------

        public GameObject target;

        protected CharacterBody TargetBody
        {
            get
            {
                if (!target)
                {
                    return null;
                }

                return target.GetComponent<CharacterBody>();
            }
        }

        protected bool Susanoo
        {
            get { return RinneganBoss.IsSusanoo(characterBody) || RinneganBossLook.Shown(gameObject); }
        }

        // ---- Actor ------------------------------------------------------

        protected void Play(string state, float duration, float crossfade = 0.08f, string fallback = "BufferEmpty")
        {
            // The clip name comes from SasukeAnimator.Resolve with the fallback passed along; the
            // duration is clamped to at least 0.05 seconds to keep it away from zero.
            string clip = SasukeAnimator.Resolve(GetModelAnimator(), "FullBody, Override", state, fallback);
            PlayCrossfade("FullBody, Override", clip, "Roll.playbackRate",
                          Mathf.Max(0.05f, duration), crossfade);
        }

        // Handing back to the locomotion layer is the only way arms stop being held
        protected void Release(float crossfade = 0.2f)
        {
            PlayCrossfade("FullBody, Override", "BufferEmpty", crossfade);
        }

        protected void Face(Vector3 point)
        {
            Vector3 way = RgStrike.Flat(point - transform.position);
            if (characterDirection && way.sqrMagnitude > 0.01f)
            {
                characterDirection.forward = way.normalized;
            }
        }

        // A little at a time.
        protected void Turn(Vector3 point, float most = 180f)
        {
            Vector3 way = RgStrike.Flat(point - transform.position);
            if (characterDirection && way.sqrMagnitude > 0.01f)
            {
                // RotateTowards caps the change at most degrees, so 180 turns all the way in one
                // call, while smaller values close in over repeated calls.
                characterDirection.forward
                    = Vector3.RotateTowards(Forward, way.normalized, most * Mathf.Deg2Rad, 0f);
            }
        }

        // Flat and never zero.
        protected Vector3 Forward
        {
            get
            {
                Vector3 f = characterDirection ? characterDirection.forward : transform.forward;
                f.y = 0f;
                return f.sqrMagnitude > 0.001f ? f.normalized : Vector3.forward;
            }
        }

        // Gravity stays.
        protected void Hold()
        {
            if (!isAuthority || !characterMotor)
            {
                return;
            }

            characterMotor.moveDirection = Vector3.zero;
            // Keeps only downward vertical speed: (3, 5, 2) becomes zero and (3, -4, 2) becomes
            // (0, -4, 0), so he stops drifting and rising but still falls.
            characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
        }

        protected void PlaceFeet(Vector3 feet)
        {
            if (!isAuthority || !characterMotor)
            {
                return;
            }

            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = Vector3.zero;
            // The motor is positioned by its transform, so the offset from the feet to the
            // transform is added to put the feet exactly on the point.
            characterMotor.Motor.SetPosition(feet + (transform.position - characterBody.footPosition), false);
        }

        /// <summary>
        /// Returns a ground point away units from to along the flat line from from, trying the near
        /// side first and then the far side. A downward ray hit counts only within 3 units of to's
        /// height; with neither side found, it returns to itself. For a body radius of 1, away is
        /// 1.5 + 2 = 3.5.
        /// </summary>
        protected Vector3 Short(Vector3 from, Vector3 to)
        {
            Vector3 way = RgStrike.Flat(to - from);
            float away = Mathf.Max(characterBody.radius, 1.5f) + 2f;
            way = way.sqrMagnitude > 0.25f ? way.normalized : Forward;

            foreach (float side in new[] { -1f, 1f })
            {
                RaycastHit hit;
                Vector3 top = to + way * away * side + Vector3.up * 4f;
                if (Physics.Raycast(top, Vector3.down, out hit, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                    && Mathf.Abs(hit.point.y - to.y) < 3f)
                {
                    return hit.point;
                }
            }
            return to;
        }

        protected Vector3 ChildAt(string name, Vector3 fallback)
        {
            Transform child = FindModelChild(name);
            return child ? child.position : fallback;
        }

        protected void Say(string[] lines, float volume = 1f, bool important = true)
        {
            StormVoice.Say(gameObject, lines, volume, important);
        }

        protected TeamIndex Team
        {
            get { return GetTeam(); }
        }

        protected float Life
        {
            get
            {
                HealthComponent health = characterBody.healthComponent;
                // Health as a share of full health, or 1 when there is no health component or full
                // health is zero, so no division by zero occurs.
                return health && health.fullHealth > 0f ? health.health / health.fullHealth : 1f;
            }
        }

        protected Vector3 FloorCenter
        {
            get { return KizunaArena.current == null ? characterBody.footPosition : KizunaArena.current.center; }
        }

        // ---- Effects ----------------------------------------------------

        // A null or network spawn from a stray call never throws
        protected static void Fx(GameObject effect, Vector3 at, float scale, bool networked)
        {
            if (!effect)
            {
                return;
            }
            if (networked && !NetworkServer.active)
            {
                return;
            }
            EffectManager.SpawnEffect(effect, new EffectData { origin = at, scale = scale }, networked);
        }

        protected static void Swapped(Vector3 at, float scale)
        {
            Fx(SasukeAssets.swapEffect, at + Vector3.up, scale, false);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Subclasses write their own fields after this call and must read them after
            // base.OnDeserialize, in the same order.
            writer.Write(target);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            target = reader.ReadGameObject();
        }
    }
}
