using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Linq;
using EntityStates;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
    public class SasukeRinneganMain : GenericCharacterMain
    {
    private const float chestHeight = 1.2f; // ~mid-torso off the ground
    private const float shinHeight = 0.35f; // ~calf height off the ground

    private const float maxWallNormalUp = 0.6f;    // max |normal.y| that counts as a vertical wall
    private const float wallAcceleration = 90f;    // m/s^2 toward the target velocity
    private const float wallTurnRate = 12f;        // how fast the wall direction follows a curving wall
    internal const float stickSpeed = 1f;          // the pull toward the wall
    private const float stillSpeed = 0.5f;         // held still: won't slide down
    private const float ledgeForwardCoefficient = 0.5f;
    private const float headingTurnRate = 720f; // facing turn rate while running on the wall
    private const float aimAlongWall = 0.35f; // how far the aim must point along the wall to turn the body
    private const float remoteStickSpeed = 2f; // stick pull for remote proxies - the owner's velocity isn't here yet
    private const float remoteFallMargin = 1.5f; // departing faster than their climb they've left the wall
    private const string wallLayer = "Wall, Override"; // upper layer - wall pose replaces the walk cycle
    private const string runState = "WallRun";
    private const string hangState = "WallHang";
    private const string wallRunRate = "WallRun.playbackRate";
    private const string wallHeadingParameter = "WallHeading"; // the model's own wall layer turns with this
    private const string releaseState = "BufferEmpty"; // the layer's rest pose

    private bool climbing;
    private bool gravityOff;
    private Vector3 intoWall;     // unit, pointing at the wall
    private Vector3 wallVelocity; // velocity along the wall

    // heading on the wall in degrees, -180..180 around the wall normal, 0 = straight up

    private float heading;
    private float targetHeading;
    private bool snapHeading; // new wall: turn straight
    private string wallAnimation; // last one played, for crossfades in and back out
    private int headingParameterFound; // 0 = not looked up yet, 1 = found, -1 = missing
    private Vector3 resumeWall; // the wall we just dropped off - keep its direction while falling
    private bool flying;
    private bool flightGravityOff;
    private float jumpHeld;
    private Vector3 flightVelocity;
    private EntityStateMachine flightMachine;
    private Vector3 lastPosition; // what remote proxies measure each other by - they get no velocity
    private Vector3 measuredVelocity;
    private bool positionKnown;
    private float normalTurnSpeed = -1f; // below zero = nothing taken from the direction component

        public override void OnEnter()
        {
            base.OnEnter();

            // the wall the previous state was hanging on - carried over so the facing won't snap round
            SasukeCast cast = GetComponent<SasukeCast>();
            if (cast)
            {
                if (isAuthority) resumeWall = cast.wallInto;
                // Cleared on every machine, so a carried-over wall is consumed once.
                cast.wallInto = Vector3.zero;
            }
        }

        // while attacking, aiming too far away from the movement direction drops the sprint
        public override void GatherInputs()
        {
            base.GatherInputs();
            if (!sprintInputReceived || !hasInputBank || !characterBody) return;
            if (!Attacking()) return;
            Vector3 aim = inputBank.aimDirection; aim.y = 0f;
            Vector3 move = inputBank.moveVector; move.y = 0f;
            // A zero movement vector normalizes to zero and gives a dot of 0, below 0.5, so
            // standing still while attacking also drops sprint.
            if (Vector3.Dot(aim.normalized, move.normalized) < attackSprintMinDot) sprintInputReceived = false;
        }

        // aiming or casting - including the bare right click that only shoulders
        private bool Attacking()
        {
            return characterBody.shouldAim || inputBank.skill1.down || inputBank.skill2.down || inputBank.skill4.down;
        }

        /// <summary>
        /// Aim more than 60° away from the movement direction counts as off course.
        /// </summary>
        private static readonly float attackSprintMinDot = Mathf.Cos(60f * Mathf.Deg2Rad); // cos(60°)
       
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority)
            {
                // Climbing updates first, so flight sees this step's climbing flag, and a wall
                // always wins over flight.
                UpdateClimbing();
                UpdateFlight();
            }
            else
            {
                // the body runs this on every machine: proxies take the wall and flight poses from
                // what they can see of their owner
                UpdateRemoteClimbing(flying);
                if (!flightMachine) flightMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Flight");
                flying = flightMachine && flightMachine.state is PerfectFlying;
            }
            MeasureVelocity();

            if (climbing) FaceWall();
            UpdateWallAnimation();
        }

        // hold jump to fly: after a short hold, or at once while airborne and not rising;
        // never while climbing and only while the form is shown
        private void UpdateFlight()
        {
            bool jump = hasInputBank && inputBank.jump.down;
            jumpHeld = jump ? jumpHeld + Time.fixedDeltaTime : 0f;
            // Once flying, holding jump keeps it; otherwise takes 0.2 s of hold, or at once when
            // airborne and no longer rising faster than 0.5 m/s.
            bool wants = hasCharacterMotor && jump && !climbing && PerfectContent.Shown(characterBody)
                         && (flying || jumpHeld >= 0.2f
                                   || (!characterMotor.isGrounded && characterMotor.velocity.y <= 0.5f));
            SetFlight(wants);
            if (!flying) return;

            // WASD steers horizontally, the crosshair vertically
            float speed = characterBody.moveSpeed * 1.35f;
            Vector3 move = inputBank.moveVector; move.y = 0f;           // WASD - which way you're going
            Vector3 want = Vector3.zero;
            if (move.sqrMagnitude > 0.01f)
            {
                move.Normalize();
                Vector3 look = inputBank.aimDirection;                  // crosshair - which way you're facing
                Vector3 flat = new Vector3(look.x, 0f, look.z);
                // Aiming back against the movement flips the vertical, so looking up while moving
                // away from the look still climbs toward where the crosshair points.
                bool cross = flat.sqrMagnitude > 1e-4f && Vector3.Dot(flat.normalized, move) < -0.1f;
                want = move * speed;                                    // horizontal: always WASD
                want.y = look.y * (cross ? -1f : 1f) * speed * 0.85f;   // vertical: always the crosshair
            }
            // Full speed from rest in 0.25 s; with moveSpeed 7, speed is 9.45 and vertical speed
            // tops out at 0.85 of that.
            flightVelocity = Vector3.MoveTowards(flightVelocity, want, speed * 4f * Time.fixedDeltaTime);

            // keep the motor from snapping back onto the ground
            characterMotor.Motor.ForceUnground(0.1f);
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = flightVelocity;
        }

        private void SetFlight(bool on)
        {
            // Returns only when both the pose flag and the gravity count already match, so a step
            // where they disagree still settles the count.
            if (flying == on && flightGravityOff == on) return;
            flying = on;

            // Flight keeps its own flag apart from the climbing one, so the two counts on the
            // counter come on and off independently.
            if (hasCharacterMotor && flightGravityOff != on)
            {
                flightGravityOff = on;
                CharacterGravityParameters gravity = characterMotor.gravityParameters;
                gravity.channeledAntiGravityGranterCount += on ? 1 : -1;
                characterMotor.gravityParameters = gravity;

                if (!flightMachine) flightMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Flight");
                if (on)
                {
                    flightVelocity = characterMotor.velocity;
                    if (flightMachine && !(flightMachine.state is PerfectFlying)) flightMachine.SetNextState(new PerfectFlying());
                }
                else
                {
                    // release into the landing; only from our own state, so a fall during the pose can't relaunch it
                    LaunchFlight.Begin(base.characterBody, true);
                    if (flightMachine && flightMachine.state is PerfectFlying) flightMachine.SetNextStateToMain();
                }
            }
        }

        // What to take for velocity: the owner's on their machine, a proxy's own step. A proxy's
        // speed is smoothed so the pose doesn't twitch with every frame's jitter.
        private void MeasureVelocity()
        {
            Vector3 here = transform.position;
            if (positionKnown)
            {
                // Blends 30% of the new step in each fixed step; the time floor keeps a zero step
                // from dividing by zero. The first call after entering only records the position.
                measuredVelocity = Vector3.Lerp(measuredVelocity, (here - lastPosition) / Mathf.Max(Time.fixedDeltaTime, 1e-4f), 0.3f);
            }
            lastPosition = here;
            positionKnown = true;
        }

        // the flight poses: SusFly at speed, SusStandby nearly still where the model has it, SusHover otherwise
        private string FlightPose()
        {
            Vector3 velocity = (isAuthority && hasCharacterMotor) ? characterMotor.velocity : measuredVelocity;
            velocity.y = 0f;
            float speed = velocity.magnitude;
            if (speed > 5f) return "SusFly";
            // Under 1.5 m/s horizontally, standby if the model has that state.
            return speed < 1.5f && HasState(modelAnimator, "SusStandby") ? "SusStandby" : "SusHover";
        }

        public override void Update()
        {
            base.Update(); // sprint and the stocked primary run in GenericCharacterMain.Update

            if (climbing) FaceWall();
            TurnOnWall();
        }

        // whichever way the state goes - aerial, grounded, knocked off - the model stops running under him
        public override void OnExit()
        {
            if (climbing && isAuthority)
            {
                // left mid-wall - hand the wall on to the next state
                SasukeCast.Get(gameObject).wallInto = intoWall;
            }
            StopClimbing();
            if (isAuthority) SetFlight(false); // and the flying posture comes off with it
            flying = false;
            // Runs after climbing and flying are cleared, so the layer fades back to its rest pose
            // before leaving.
            UpdateWallAnimation();
            base.OnExit();
        }

        // airborne against a wall, jump is kept for climbing rather than jumping
        public override void ProcessJump()
        {
            if (hasCharacterMotor && jumpInputReceived && !characterMotor.isGrounded
                && FindWall(chestHeight, WallDirection(), out _))
            {
                // Consuming the input stops the base from spending an air jump against the wall.
                jumpInputReceived = false; // walls are for running, not jump-carrying
                return;
            }
            base.ProcessJump();
        }

        private void UpdateClimbing()
        {
            if (!hasCharacterMotor || !hasInputBank)
            {
                StopClimbing();
                return;
            }

            bool wants = inputBank.jump.down && !characterMotor.isGrounded; // grounded keeps ordinary jumps
            RaycastHit hit = default;
            bool confirmed = wants && FindWall(chestHeight, WallDirection(), out hit);
            // The dropped-off wall steers only the first wall search after entering, then it is
            // gone.
            resumeWall = Vector3.zero;

            if (confirmed)
            {
                Climb(hit);
                return;
            }

            if (climbing)
            {
                // Read before StopClimbing, which zeroes wallVelocity.
                bool sprinting = wallVelocity.y > 0.5f; // we were going up the wall, at speed
                Vector3 into = intoWall;
                StopClimbing(); // lets go with the stick's own push

                // carried on past the top with the jump held: the flick straight off the wall. Re-find
                // the wall lower down along the same into-wall direction - the chest cast loses sight
                // of it the instant the body reaches the top - and throw the momentum up and over.
                if (wants && sprinting && FindWall(shinHeight, into, out hit))
                {
                    // At least 9 m/s upward however slow the body is.
                    float speed = Mathf.Max(9f, ClimbSpeed());
                    characterMotor.velocity = (Vector3.up * speed) + (into * characterBody.moveSpeed * ledgeForwardCoefficient);
                }
            }
        }

        // stick to the wall and run along it with the movement input
        private void Climb(RaycastHit wall)
        {
            Vector3 into = WallInto(wall);

            if (!climbing)
            {
                climbing = true;
                intoWall = into;
                wallVelocity = Vector3.zero;

                // new wall: the heading settles square with the wall
                targetHeading = 0f;
                snapHeading = true;
            }
            else
            {
                // follows the wall's normal, so a curve turns him too
                float k = 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime);
                intoWall = Vector3.Slerp(intoWall, into, k).normalized;
            }

            SetGravity(false);

            // input toward the wall climbs up, input across it runs sideways
            Vector3 move = moveVector;
            move.y = 0f;
            // Inputs shorter than 0.1 stay unnormalized, so a slight stick tilt gives a slow
            // climb.
            if (move.sqrMagnitude > 0.01f) move.Normalize();

            // Positive toward the wall, turned into upward speed; pushing away from the wall runs
            // down it.
            float along = Vector3.Dot(move, intoWall);
            Vector3 across = move - intoWall * along;

            Vector3 aim = (Vector3.up * along + across) * ClimbSpeed();
            // At 90 m/s², reaching a 12.7 m/s climb from rest takes about 0.14 s.
            wallVelocity = Vector3.MoveTowards(wallVelocity, aim, wallAcceleration * Time.fixedDeltaTime);

            // plus a small pull into the wall, so the capsule stays against it
            characterMotor.velocity = wallVelocity + intoWall * stickSpeed;
            // Cleared so the motor's own walking doesn't add to the wall velocity.
            characterMotor.moveDirection = Vector3.zero;
        }

        // ground speed, up and over the same
        private float ClimbSpeed()
        {
            if (!characterBody) return moveSpeedStat * 1.25f;
            float s = characterBody.moveSpeed;
            // When not sprinting, the sprint multiplier is applied anyway, so the climb runs at
            // sprint pace: moveSpeed 7 and multiplier 1.45 give 7 * 1.45 * 1.25 = 12.7.
            if (!characterBody.isSprinting) s *= characterBody.sprintingSpeedMultiplier;
            return s * 1.25f;
        }

        private void StopClimbing()
        {
            if (!climbing && !gravityOff) return;

            climbing = false;
            wallVelocity = Vector3.zero;
            SetGravity(true);
            ReleaseFacing();
        }

        private static Vector3 WallInto(RaycastHit wall)
        {
            Vector3 normal = wall.normal;
            normal.y = 0f;                // a leaning wall still gives a horizontal direction
            // FindWall only passes normals with |y| below 0.6, so the flattened normal is at least
            // sqrt(1 - 0.36) = 0.8 long and normalizes safely.
            return -normal.normalized;    // points at the wall
        }

        // anti-gravity on while climbing, off again when he lets go
        private void SetGravity(bool on)
        {
            // Each flag owns at most one count on the shared anti-gravity counter; this early
            // return keeps every +1 matched by exactly one -1, however often it is called.
            if (!hasCharacterMotor || gravityOff == !on) return;

            gravityOff = !on;
            CharacterGravityParameters gravity = characterMotor.gravityParameters;
            gravity.channeledAntiGravityGranterCount += on ? -1 : 1;
            characterMotor.gravityParameters = gravity;
        }

        // keeps his front aimed at the wall; turnSpeed 0 stops the aim from turning the body away
        private void FaceWall()
        {
            if (!hasCharacterDirection) return;

            if (normalTurnSpeed < 0f)
            {
                // Captured once (-1 marks nothing taken), so calling this every frame doesn't
                // overwrite the saved speed with the 0 set here.
                normalTurnSpeed = characterDirection.turnSpeed;
                characterDirection.turnSpeed = 0f;
            }

            characterDirection.moveVector = intoWall;
            characterDirection.forward = intoWall;
        }

        // gives the direction component its own turn speed back
        private void ReleaseFacing()
        {
            if (normalTurnSpeed >= 0f && hasCharacterDirection) characterDirection.turnSpeed = normalTurnSpeed;
            normalTurnSpeed = -1f;
        }

        // where to look for a wall: the one being climbed, the one just dropped off, else the movement input
        private Vector3 WallDirection()
        {
            if (climbing) return intoWall;

            if (resumeWall.sqrMagnitude > 0.01f) return resumeWall; // falling with the wall still under him

            // WASD, not the look: moving is how a player swings onto a wall
            Vector3 move = moveVector;
            move.y = 0f;
            if (move.sqrMagnitude < 0.01f && hasInputBank) // no movement input: fall back to the aim
            {
                move = inputBank.aimDirection;
                move.y = 0f;
            }
            return move;
        }

        // remote proxies: airborne, not flying and not falling faster than a climb allows,
        // with a wall in front - then he's on the wall
        private void UpdateRemoteClimbing(bool winged)
        {
            bool was = climbing;
            climbing = false;

            // Hysteresis: a proxy already on the wall may sink up to climb speed plus 1.5 before
            // it counts as off (climb speed 12.7 gives -14.2 m/s), while a new wall needs no worse
            // than -2 m/s.
            float support = was ? (ClimbSpeed() + remoteFallMargin) : remoteStickSpeed;
            bool falling = hasCharacterMotor && !characterMotor.isGrounded && estimatedVelocity.y >= -support;

            if (!winged && falling)
            {
                // same turn towards the wall as on the owner's machine
                Vector3 from = was ? intoWall : hasCharacterDirection ? characterDirection.forward : transform.forward;
                if (FindWall(chestHeight, from, out RaycastHit wall))
                {
                    climbing = true;
                    Vector3 look = WallInto(wall);
                    intoWall = was
                        ? Vector3.Slerp(intoWall, look, 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized
                        : look;

                    // the part of his velocity that runs along the wall
                    wallVelocity = estimatedVelocity - intoWall * Vector3.Dot(estimatedVelocity, intoWall);
                    if (!was)
                    {
                        targetHeading = 0f;
                        snapHeading = true; // settles square with the wall
                    }
                }
            }

            if (!climbing)
            {
                wallVelocity = Vector3.zero;
                if (was) ReleaseFacing();
            }
        }

        // a ray against the world layer at the given height, reaching just past the capsule;
        // only near-vertical surfaces count as walls
        private bool FindWall(float height, Vector3 direction, out RaycastHit hit)
        {
            direction.y = 0f;
            // No horizontal direction, such as no input and a straight-down aim, finds no wall.
            if (direction.sqrMagnitude < 0.01f || !hasCharacterMotor)
            {
                hit = default;
                return false;
            }

            Vector3 origin = characterBody.footPosition + Vector3.up * height;
            // Reach is the capsule radius plus 0.6; a 0.5 radius gives a 1.1 m ray.
            float range = characterMotor.capsuleRadius + 0.6f;
            return Physics.Raycast(origin, direction.normalized, out hit, range,
                   RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && Mathf.Abs(hit.normal.y) < maxWallNormalUp;
        }

        // the heading follows how he's moving along the wall; held still, it follows the aim
        // when he's aiming along the wall, otherwise it holds
        private void UpdateHeading(bool moving)
        {
            Vector3 look = Vector3.zero;
            if (moving)
            {
                look = wallVelocity;
            }
            else if (characterBody && characterBody.shouldAim && hasInputBank)
            {
                Vector3 aim = inputBank.aimDirection;
                Vector3 along = aim - intoWall * Vector3.Dot(aim, intoWall);
                // The aim's length along the wall plane must reach 0.35 before it turns the
                // heading.
                if (along.magnitude >= aimAlongWall) look = along;
            }

            if (look.sqrMagnitude >= 0.0001f)
            {
                Vector3 across = Vector3.Cross(Vector3.up, intoWall);
                // 0 going straight up, ±90 running sideways, 180 going straight down; across is up
                // × intoWall.
                targetHeading = Mathf.Atan2(-Vector3.Dot(look, across), look.y) * Mathf.Rad2Deg;
            }

            // A new wall sets the heading at once instead of turning toward it.
            if (snapHeading)
            {
                heading = targetHeading;
                snapHeading = false;
            }
        }

        // shortest way round, so -180° → 180° can't whip the long way; every rendered frame
        private void TurnOnWall()
        {
            if (!climbing) return;
            // DeltaAngle(0, x) wraps the result back into -180..180; 720°/s turns half round in
            // 0.25 s.
            heading = Mathf.DeltaAngle(0f, Mathf.MoveTowardsAngle(heading, targetHeading, headingTurnRate * Time.deltaTime));

            Animator animator = modelAnimator;
            if (HasHeadingParameter(animator)) animator.SetFloat(wallHeadingParameter, heading);
        }

        // picks the wall or flight pose on the wall layer and crossfades to it; with neither,
        // the layer fades back to its rest pose
        private void UpdateWallAnimation()
        {
            Animator animator = modelAnimator;
            bool moving = wallVelocity.magnitude > stillSpeed;
            string state = null;
            if (climbing)
            {
                UpdateHeading(moving); // single entry point for every frame - proxies included
                string wanted = moving ? runState : hangState;
                if (HasState(animator, wanted)) state = wanted;
            }
            else if (flying)
            {
                string pose = FlightPose();
                if (HasState(animator, pose)) state = pose;
            }
            if (state != wallAnimation)
            {
                // flight poses blend longer between each other
                bool sway = state != null && wallAnimation != null
                            && state.StartsWith("Sus") && wallAnimation.StartsWith("Sus");
                // Nothing was playing and nothing is wanted: no crossfade is issued.
                if (state != null || wallAnimation != null)
                    PlayCrossfade(wallLayer, state ?? releaseState, sway ? 0.35f : 0.2f);
                wallAnimation = state;
            }
            // the run plays at the pace he's actually moving along the wall
            if (state != null && moving && animator)
            {
                // The floor of 1 keeps a near-zero climb speed from blowing up the ratio; 6 m/s
                // against 12 gives 0.5, clamped to 0.3..1.6.
                float pace = Mathf.Max(1f, ClimbSpeed());
                animator.SetFloat(wallRunRate, Mathf.Clamp(wallVelocity.magnitude / pace, 0.3f, 1.6f));
            }
        }

        private static bool HasState(Animator animator, string state)
        {
            if (!animator) return false;
            int layer = animator.GetLayerIndex(wallLayer);
            // A missing layer gives -1 and counts as no state.
            return layer >= 0 && animator.HasState(layer, Animator.StringToHash(state));
        }

        private bool HasHeadingParameter(Animator animator)
        {
            if (!animator) return false; // not cached - this is the caller's null check too
            // Looked up once per state instance; afterwards the cached result answers.
            if (headingParameterFound == 0)
            {
                headingParameterFound = -1;
                foreach (AnimatorControllerParameter parameter in animator.parameters)
                    if (parameter.name == wallHeadingParameter) headingParameterFound = 1;
            }
            return headingParameterFound > 0;
        }
    }

    internal static class SkillCancel
    {
        // a cancel is wanted when a skill's button is down and that skill is ready
        public static bool Requested(SkillLocator skills, InputBankTest inputs, bool heldCounts)
        {
            if (!skills || !inputs) return false;
            return Wants(skills.primary, inputs.skill1, heldCounts)
                   || Wants(skills.secondary, inputs.skill2, heldCounts)
                   || Wants(skills.utility, inputs.skill3, heldCounts)
                   || Wants(skills.special, inputs.skill4, heldCounts);
        }

        // a press already claimed only counts when holding is allowed and the skill doesn't need a fresh press
        private static bool Wants(GenericSkill skill, InputBankTest.ButtonState button, bool heldCounts)
        {
            if (!skill || !button.down) return false;     // not pressed
            // A press another skill already claimed counts again only when holding is allowed and
            // the skill doesn't require a fresh press.
            if (button.hasPressBeenClaimed && (skill.mustKeyPress || !heldCounts)) return false;
            return skill.IsReady();
        }

        // back to Idle: no-op from the main state itself
        public static void CancelCombo(GameObject body)
        {
#pragma warning disable CS0618
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(body, "Weapon");
            // Switches immediately rather than on the next step; without a Weapon machine nothing
            // happens.
            if (weapon && !weapon.IsInMainState()) weapon.SetState(new Idle());
#pragma warning restore CS0618
        }
    }
}
