using EntityStates;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
    // Sasuke's main state: the stock one, plus a wall run. Holding jump in the
    // air against a wall, he sticks to it with gravity off, climbs it by
    // pushing into it and runs along it by pushing along it. Letting go, or
    // losing the wall, drops him back to normal air control; rising past the
    // top of a wall lifts him over the ledge.

    public class SasukeRinneganMain : GenericCharacterMain
    {
        // The height above his feet at which a wall is looked for.
        const float chestHeight = 1.2f;

        // The lower height checked for a ledge when he runs off the top of a wall.
        const float shinHeight = 0.35f;

        /// <summary>
        /// Hits whose normal has a vertical part of 0.6 or more count as floor or ceiling, not
        /// wall; it also lengthens the wall ray past the capsule.
        /// </summary>
        const float maxWallNormalUp = 0.6f;

        /// <summary>
        /// How fast his speed on the wall changes, in units a second per second.
        /// </summary>
        const float wallAcceleration = 90f;

        // How fast he turns to follow the wall's face.
        const float wallTurnRate = 12f;

        /// <summary>
        /// The push into the wall each step, so the motor stays touching it.
        /// </summary>
        internal const float stickSpeed = 1f;
        /// <summary>
        /// He counts as rising, for the lift over a ledge, only above this upward speed.
        /// </summary>
        const float stillSpeed = 0.5f;

        // How much of his move speed carries him forward over a ledge.
        const float ledgeForwardCoefficient = 0.5f;

        // How fast the heading on the wall turns, in degrees a second.
        const float headingTurnRate = 720f;

        // How much of the aim has to lie along the wall before it turns his heading.
        const float aimAlongWall = 0.35f;

        /// <summary>
        /// The fall speed a remote player may have and still be taken as starting to cling.
        /// </summary>
        const float remoteStickSpeed = 2f;

        // Slack for the fall speed a remote climber may have.
        const float remoteFallMargin = 1.5f;

        // The layer his wall run is played on, and its states.
        const string wallLayer = "Wall, Override";
        const string runState = "WallRun";
        const string hangState = "WallHang";
        const string wallRunRate = "WallRun.playbackRate";

        const string wallHeadingParameter = "WallHeading";
        const string releaseState = "BufferEmpty";

        bool climbing;
        bool gravityOff;
        Vector3 intoWall;
        Vector3 wallVelocity;

        // The heading on the wall the animator reads, and where it is turning to.
        float heading;
        float targetHeading;
        bool snapHeading;

        // The wall state currently played, or null.
        string wallAnimation;

        // 0 unknown, 1 present, -1 missing.
        int headingParameterFound;

        public override void OnEnter()
        {
            base.OnEnter();

            // The wall he was on when leaving this state is picked up again on the way back in.
            SasukeRinneganMod.Survivors.SasukeRinnegan.Components.SasukeCast cast
                = GetComponent<SasukeRinneganMod.Survivors.SasukeRinnegan.Components.SasukeCast>();
            if (cast)
            {
                if (isAuthority)
                {
                    // Only the authority drives the climb, so only it keeps the stored wall; it is
                    // cleared for all so it is used once.
                    resumeWall = cast.wallInto;
                }
                cast.wallInto = Vector3.zero;
            }
        }

        // While attacking, sprint is dropped when he is not moving the way he aims.
        public override void GatherInputs()
        {
            base.GatherInputs();
            if (!sprintInputReceived || !hasInputBank || !characterBody || !Attacking())
            {
                return;
            }
            Vector3 aim = inputBank.aimDirection;
            aim.y = 0f;
            Vector3 move = inputBank.moveVector;
            move.y = 0f;
            if (Vector3.Dot(aim.normalized, move.normalized) < attackSprintMinDot)
            {
                sprintInputReceived = false;
            }
        }

        /// <summary>
        /// Sprint while attacking needs move within 60° of aim: cos 60° = 0.5.
        /// </summary>
        static readonly float attackSprintMinDot = Mathf.Cos(Mathf.PI / 3f);

        bool Attacking()
        {
            return characterBody.shouldAim || inputBank.skill1.down || inputBank.skill2.down || inputBank.skill4.down;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                UpdateClimbing();
            }
            else
            {
                UpdateRemoteClimbing(false);
            }

            if (climbing)
            {
                FaceWall();
            }
            UpdateWallAnimation();
        }

        public override void Update()
        {
            base.Update();

            if (climbing)
            {
                FaceWall();
            }

            TurnOnWall();
        }

        public override void OnExit()
        {
            if (climbing && isAuthority)
            {
                // Kept so the wall is found again when this state is entered once more, after
                // another state broke the climb.
                SasukeRinneganMod.Survivors.SasukeRinnegan.Components.SasukeCast.Get(gameObject).wallInto = intoWall;
            }
            StopClimbing();
            UpdateWallAnimation();
            base.OnExit();
        }

        // He does not jump off a wall he is against.
        public override void ProcessJump()
        {
            if (hasCharacterMotor && jumpInputReceived && !characterMotor.isGrounded
                && FindWall(chestHeight, WallDirection(), out _))
            {
                jumpInputReceived = false;
                return;
            }
            base.ProcessJump();
        }

        // The wall he was on when he last left this state.
        Vector3 resumeWall;

        void UpdateClimbing()
        {
            if (!hasCharacterMotor || !hasInputBank)
            {
                StopClimbing();
                return;
            }

            // He clings only while jump is held in the air.
            bool want = inputBank.jump.down && !characterMotor.isGrounded;

            RaycastHit hit = default;
            bool onWall = want && FindWall(chestHeight, WallDirection(), out hit);
            // The stored wall is only a hint for the first step back in this state.
            resumeWall = Vector3.zero;
            if (onWall)
            {
                Climb(hit);
                return;
            }

            if (climbing)
            {
                bool rising = wallVelocity.y > stillSpeed;
                Vector3 releaseInto = intoWall;
                StopClimbing();

                // Past the top of a wall while still going up, he is lifted over the ledge.
                if (want && rising && FindWall(shinHeight, releaseInto, out hit))
                {
                    // At least 9 up, and forward half his move speed, to clear the lip.
                    float lift = Mathf.Max(9f, ClimbSpeed());
                    characterMotor.velocity = Vector3.up * lift + releaseInto * characterBody.moveSpeed * ledgeForwardCoefficient;
                }
            }
        }

        void Climb(RaycastHit wall)
        {
            Vector3 toward = WallInto(wall);

            if (!climbing)
            {
                climbing = true;
                intoWall = toward;
                wallVelocity = Vector3.zero;
                targetHeading = 0f;
                snapHeading = true;
            }
            else
            {
                // The direction into the wall turns smoothly to follow a bending face, at the same
                // speed whatever the step length.
                intoWall = Vector3.Slerp(intoWall, toward, 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized;
            }

            SetGravity(false);

            Vector3 move = moveVector;
            move.y = 0f;
            if (move.sqrMagnitude > 0.01f)
            {
                move.Normalize();
            }

            // Pushing into the wall climbs it; pushing along it runs along it.
            float inward = Vector3.Dot(move, intoWall);
            Vector3 across = move - intoWall * inward;

            // Into the wall turns to straight up; for example, a push half in and half along
            // climbs at half speed and runs at half speed.
            Vector3 desired = (Vector3.up * inward + across) * ClimbSpeed();
            wallVelocity = Vector3.MoveTowards(wallVelocity, desired, wallAcceleration * Time.fixedDeltaTime);

            // A small push into the wall keeps him touching it.
            characterMotor.velocity = wallVelocity + intoWall * stickSpeed;

            characterMotor.moveDirection = Vector3.zero;
        }

        float ClimbSpeed()
        {
            // His sprinting move speed, a quarter faster.
            if (!characterBody)
            {
                return moveSpeedStat * 1.25f;
            }
            float speed = characterBody.moveSpeed;
            if (!characterBody.isSprinting)
            {
                // When he is not sprinting the sprint multiplier is applied, so the speed is the
                // same either way.
                speed *= characterBody.sprintingSpeedMultiplier;
            }
            return speed * 1.25f;
        }

        void StopClimbing()
        {
            // Both flags are checked so gravity is given back even when climbing has already been
            // cleared.
            if (!climbing && !gravityOff)
            {
                return;
            }

            climbing = false;

            wallVelocity = Vector3.zero;
            SetGravity(true);
            ReleaseFacing();
        }

        // The level direction into the wall.
        static Vector3 WallInto(RaycastHit wall)
        {
            Vector3 away = wall.normal;
            away.y = 0f;
            return -away.normalized;
        }

        // Gravity is switched off through the motor's channeled anti-gravity granter count.
        void SetGravity(bool on)
        {
            // Only a real change moves the count, so it is never raised twice or lowered below
            // what was added.
            if (!hasCharacterMotor || gravityOff == !on)
            {
                return;
            }

            gravityOff = !on;
            CharacterGravityParameters gravity = characterMotor.gravityParameters;
            gravity.channeledAntiGravityGranterCount += on ? -1 : 1;
            characterMotor.gravityParameters = gravity;
        }

        // While he is on the wall he faces into it; the turn speed is stored and restored when he lets go.
        float normalTurnSpeed = -1f;

        void FaceWall()
        {
            if (!hasCharacterDirection)
            {
                return;
            }

            if (normalTurnSpeed < 0f)
            {
                normalTurnSpeed = characterDirection.turnSpeed;
                // His turn speed is zeroed so the game does not turn him away from the wall; it is
                // stored once and given back in ReleaseFacing.
                characterDirection.turnSpeed = 0f;
            }

            characterDirection.moveVector = intoWall;
            characterDirection.forward = intoWall;
        }

        void ReleaseFacing()
        {
            if (normalTurnSpeed >= 0f && hasCharacterDirection)
            {
                characterDirection.turnSpeed = normalTurnSpeed;
            }
            normalTurnSpeed = -1f;
        }

        // Where to look for a wall: the one he is on, the one he came back to, else where he moves or aims.
        Vector3 WallDirection()
        {
            if (climbing)
            {
                return intoWall;
            }

            if (resumeWall.sqrMagnitude>0.01f)
            {
                return resumeWall;
            }

            Vector3 move = moveVector;
            move.y = 0f;
            if (move.sqrMagnitude < 0.01f && hasInputBank)
            {
                move = inputBank.aimDirection;
                move.y = 0f;
            }
            return move;
        }

        // Other players' wall runs, read off their estimated velocity.
        void UpdateRemoteClimbing(bool winged)
        {
            bool wasOn = climbing;
            climbing = false;

            // A remote player already on the wall may be falling up to his climb speed plus the
            // slack; to start he must fall slower than 2.
            float rate = wasOn ? ClimbSpeed() + remoteFallMargin : remoteStickSpeed;

            if (!winged && hasCharacterMotor && !characterMotor.isGrounded
                && estimatedVelocity.y >= -rate)
            {
                Vector3 into = wasOn
                    ? intoWall
                    : hasCharacterDirection ? characterDirection.forward : transform.forward;

                if (FindWall(chestHeight, into, out RaycastHit hit))
                {
                    climbing = true;
                    Vector3 toward = WallInto(hit);
                    intoWall = wasOn
                        ? Vector3.Slerp(intoWall, toward, 1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized
                        : toward;
                    // Only the part of the velocity along the face counts, the same as the
                    // authority's wall velocity.
                    wallVelocity = estimatedVelocity - intoWall * Vector3.Dot(estimatedVelocity, intoWall);

                    if (!wasOn)
                    {
                        targetHeading = 0f;
                        snapHeading = true;
                    }
                }
            }

            if (!climbing)
            {
                wallVelocity = Vector3.zero;
                if (wasOn)
                {
                    ReleaseFacing();
                }
            }
        }

        // A wall close to him, at the given height, steep enough to climb.
        bool FindWall(float height, Vector3 direction, out RaycastHit hit)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f || !hasCharacterMotor)
            {
                hit = default;
                return false;
            }

            Vector3 chest = characterBody.footPosition + Vector3.up * height;
            // The ray reaches 0.6 past the capsule.
            float reach = characterMotor.capsuleRadius + maxWallNormalUp;

            return Physics.Raycast(chest, direction.normalized, out hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && Mathf.Abs(hit.normal.y) < maxWallNormalUp;
        }

        // The heading on the wall follows where he moves along it, or where he aims while he holds still.
        void UpdateHeading(bool moving)
        {
            Vector3 desired = Vector3.zero;
            if (moving)
            {
                desired = wallVelocity;
            }
            else if (characterBody && characterBody.shouldAim && hasInputBank)
            {
                Vector3 aim = inputBank.aimDirection;
                Vector3 across = aim - intoWall * Vector3.Dot(aim, intoWall);
                if (across.magnitude >= aimAlongWall) desired = across;
            }

            if (desired.sqrMagnitude >= 0.0001f)
            {
                Vector3 side = Vector3.Cross(Vector3.up, intoWall);
                // 0 is straight up the wall, ±90 along it and 180 down.
                targetHeading = Mathf.Atan2(-Vector3.Dot(desired, side), desired.y) * Mathf.Rad2Deg;
            }

            if (snapHeading)
            {
                heading = targetHeading;
                snapHeading = false;
            }
        }

        void TurnOnWall()
        {
            if (!climbing)
            {
                return;
            }

            // Kept within ±180 so the animator sees no jump when the heading passes 180.
            heading = Mathf.DeltaAngle(0f, Mathf.MoveTowardsAngle(heading, targetHeading, headingTurnRate * Time.deltaTime));

            Animator animator = modelAnimator;
            if (HasHeadingParameter(animator))
            {
                animator.SetFloat(wallHeadingParameter, heading);
            }
        }

        void UpdateWallAnimation()
        {
            Animator animator = modelAnimator;
            bool moving = wallVelocity.magnitude > 0.5f;

            string wanted = null;
            if (climbing)
            {
                UpdateHeading(moving);
                string state = moving ? runState : hangState;
                if (HasState(animator, state))
                {
                    wanted = state;
                }
            }

            if (wanted != wallAnimation)
            {
                // The release state plays only when a wall state was playing, so nothing is played
                // on the layer outside a climb.
                if (wanted != null || wallAnimation != null)
                {
                    PlayCrossfade(wallLayer, wanted ?? releaseState, 0.15f);
                }
                wallAnimation = wanted;
            }

            // The run's playback rate follows his speed along the wall.
            if (wanted != null && moving && animator)
            {
                float speed = Mathf.Max(1f, ClimbSpeed());
                // For example, at the full climb speed it plays at 1; it is held between 0.3 and
                // 1.5.
                animator.SetFloat(wallRunRate, Mathf.Clamp(wallVelocity.magnitude / speed, 0.3f, 1.5f));
            }
        }
        static bool HasState(Animator animator, string state)
        {
            if (!animator)
            {
                return false;
            }
            int layer = animator.GetLayerIndex(wallLayer);
            return layer >= 0 && animator.HasState(layer, Animator.StringToHash(state));
        }

        // Looked up once per state.
        bool HasHeadingParameter(Animator animator)
        {
            if (!animator)
            {
                return false;
            }
            if (headingParameterFound == 0)
            {
                // Marked missing first, so the search runs only once even when the parameter is
                // not there.
                headingParameterFound = -1;
                foreach (AnimatorControllerParameter parameter in animator.parameters)
                {
                    if (parameter.name == wallHeadingParameter)
                    {
                        headingParameterFound = 1;
                    }
                }
            }
            return headingParameterFound > 0;
        }
    }
}
