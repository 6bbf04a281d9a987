// Stand-in for the game's character movement: motor (gravity, flat ground at y = 0, landing), direction, input bank.
using System;
using UnityEngine;
using KinematicCharacterController;

namespace RoR2
{
    public partial struct CharacterGravityParameters
    {
        public int channeledAntiGravityGranterCount;
        internal bool CheckShouldUseGravity() => channeledAntiGravityGranterCount <= 0;
    }

    public partial class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 rootMotion;
        public Vector3 moveDirection;
        public float mass = 100f;
        public float airControl = 0.25f;
        public bool disableAirControlUntilCollision;
        public int jumpCount;
        public CharacterGravityParameters gravityParameters;
        public bool useGravity => gravityParameters.CheckShouldUseGravity();
        bool grounded;
        public bool isGrounded => grounded;
        float lastFallSpeed;

        KinematicCharacterMotor motor;
        public KinematicCharacterMotor Motor { get { if (!motor || motor.gameObject != gameObject) motor = GetComponent<KinematicCharacterMotor>(); return motor; } }
        public CapsuleCollider capsuleCollider
        {
            get
            {
                var m = Motor;
                if (m && m.Capsule) return m.Capsule;
                return GetComponent<CapsuleCollider>();
            }
        }
        public float capsuleRadius { get { var c = capsuleCollider; return c ? c.radius * Mathf.Abs(c.transform.lossyScale.x) : 0.5f; } }

        CharacterBody body;
        CharacterBody Body { get { if (!body || body.gameObject != gameObject) body = GetComponent<CharacterBody>(); return body; } }

        public float walkSpeed
        {
            get
            {
                var b = Body;
                if (!b) return 7f;
                return b.moveSpeed * (b.isSprinting ? b.sprintingSpeedMultiplier : 1f);
            }
        }

        void Start()
        {
            grounded = FootY() <= GroundHeight(transform.position) + 0.05f;
        }

        float FootY() { var b = Body; return b ? b.footPosition.y : transform.position.y; }
        float FootOffset() { var b = Body; return b ? b.FootOffset() : 0f; }

        // Highest walkable surface (world layer) under a point, the ground plane at y = 0 at least.
        static float GroundHeight(Vector3 at, float above = 0.5f)
        {
            // Ground is a single downward raycast against world-layer surfaces whose normal has y
            // above 0.5 (slopes under 60°), with the y = 0 plane otherwise; the game's motor finds
            // ground through KinematicCharacterMotor collision instead.
            float best = 0f;
            if (Physics.Raycast(at + Vector3.up * above, Vector3.down, out RaycastHit hit, above + Mathf.Max(0f, at.y) + 1f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && hit.normal.y > 0.5f)
                best = hit.point.y;
            return best;
        }

        /// <summary>
        /// The game's CharacterMotor passes its velocity to KinematicCharacterMotor, which resolves
        /// collision. This stub moves the body itself: it adds gravity, steers horizontal speed
        /// toward moveDirection and clamps the feet to GroundHeight. Walls and ceilings are never
        /// checked, and the result is written through SetPosition.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var b = Body;
            bool unground = Motor && Motor.MustUnground();
            if (grounded && (unground || velocity.y > 0f)) grounded = false;

            if (!grounded && useGravity) velocity += Physics.gravity * dt;

            Vector3 want = moveDirection;
            if (want.sqrMagnitude > 1f) want.Normalize();
            want *= walkSpeed;
            float accel = (b ? b.acceleration : 80f) * (grounded ? 1f : (disableAirControlUntilCollision ? 0f : airControl));
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 target = new Vector3(want.x, 0f, want.z);
            if (!grounded && target.sqrMagnitude < 1e-6f) target = flat;
            flat = Vector3.MoveTowards(flat, target, accel * dt);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (!useGravity && !grounded && Mathf.Abs(want.y) > 0f) velocity.y = Mathf.MoveTowards(velocity.y, want.y, accel * dt);

            Vector3 before = transform.position;
            Vector3 next = before + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;

            float offset = FootOffset();
            float footBefore = before.y - offset, footNext = next.y - offset;
            float ground = GroundHeight(new Vector3(next.x, Mathf.Max(footBefore, footNext), next.z));
            bool wasGrounded = grounded;
            if (footNext <= ground + 1e-4f && (velocity.y <= 0f || footNext < ground) && !(unground && footNext >= ground))
            {
                next.y = ground + offset;
                if (!wasGrounded)
                {
                    lastFallSpeed = -velocity.y;
                    Land(b);
                }
                velocity.y = 0f;
                grounded = true;
            }
            else if (grounded && footNext > ground + 0.05f) grounded = false;
            SetPosition(next);
        }

        void SetPosition(Vector3 p)
        {
            // The game lets KinematicCharacterMotor move the body each tick from the velocity the
            // controller reports. Here the position computed above is placed directly, and the
            // motor does no movement of its own.
            if (Motor) Motor.SetPosition(p, true);
            else transform.position = p;
        }

        void Land(CharacterBody b)
        {
            jumpCount = 0;
            disableAirControlUntilCollision = false;
            float speed = lastFallSpeed;
            StandIn.Events.Log("land", $"{name} at {transform.position} ({speed:0.#} m/s)");
            if (!b || !b.healthComponent || (b.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0) return;
            const float safe = 38f;
            if (speed <= safe) return;
            float share = Mathf.Clamp01((speed - safe) / 60f);
            var hc = b.healthComponent;
            hc.TakeDamage(new DamageInfo
            {
                attacker = null,
                inflictor = null,
                damage = hc.fullHealth * share,
                position = b.footPosition,
                procCoefficient = 0f,
                damageType = DamageType.FallDamage | (b.isPlayerControlled ? DamageType.NonLethal : DamageType.Generic) | DamageType.BypassArmor,
            });
        }
    }

    public partial class RigidbodyMotor : MonoBehaviour { }

    public partial class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public float turnSpeed = 720f;
        public Vector3 moveVector;
        Vector3 _forward = Vector3.forward;
        bool seeded;
        public Vector3 forward
        {
            get { Seed(); return _forward; }
            set { seeded = true; value.y = 0f; if (value.sqrMagnitude > 1e-8f) _forward = value.normalized; Apply(); }
        }

        void Seed()
        {
            if (seeded) return;
            seeded = true;
            var t = Target();
            Vector3 f = t ? t.forward : transform.forward;
            f.y = 0f;
            if (f.sqrMagnitude > 1e-8f) _forward = f.normalized;
        }

        Transform Target()
        {
            if (targetTransform) return targetTransform;
            var locator = GetComponent<ModelLocator>();
            if (!locator) return null;
            return locator.modelBaseTransform ? locator.modelBaseTransform : locator.modelTransform;
        }

        void Apply()
        {
            var t = Target();
            if (t && t != transform) t.rotation = Quaternion.LookRotation(_forward, Vector3.up);
        }

        void FixedUpdate()
        {
            Seed();
            Vector3 want = new Vector3(moveVector.x, 0f, moveVector.z);
            if (want.sqrMagnitude > 1e-6f && turnSpeed > 0f)
                _forward = Vector3.RotateTowards(_forward, want.normalized, turnSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f).normalized;
            Apply();
        }
    }

    public partial class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool hasPressBeenClaimed;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { if (!newState) hasPressBeenClaimed = false; wasDown = down; down = newState; }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump, sprint, interact;
        public Vector3 moveVector;
        Vector3 _aim = Vector3.forward;
        public Vector3 aimDirection
        {
            get => _aim;
            set { if (value.sqrMagnitude > 1e-8f) _aim = value.normalized; }
        }
        public Vector3 aimOrigin
        {
            get { var b = GetComponent<CharacterBody>(); return b ? b.aimOrigin : transform.position; }
        }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }
}
