using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Keeps a launched body safe from fall damage and, unless asked otherwise,
    // lowers its air control until it lands again or the flight times out.
    public class LaunchFlight : MonoBehaviour
    {
        public const float airControl = 0.1f;

        private const float maxDuration = 6f;
        private const float minAirTime = 0.2f;

        private CharacterBody body;
        private CharacterMotor motor;
        private float normalAirControl;
        private float age;
        private bool airborne;
        private bool wasSafe;

        public static void Begin(CharacterBody body, bool keepControl = false)
        {
            if (!body)
            {
                return;
            }
            LaunchFlight flight = body.GetComponent<LaunchFlight>();
            if (!flight)
            {
                flight = body.gameObject.AddComponent<LaunchFlight>();
            }
            // A repeat launch restarts the timer and the landing check rather than adding a second
            // component.
            flight.age = 0f;
            flight.airborne = false;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // The motor is read only in Awake, so on the call that adds the component it is
            // already set; keepControl leaves air control untouched.
            if (flight.motor && !keepControl)
            {
                flight.motor.airControl = airControl;
            }
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            // A body safe from falls before its first launch keeps that when the flight ends.
            wasSafe = body && (body.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0;
            if (motor)
            {
                // Captured once, before any launch lowers it, so OnDestroy restores the authored
                // value and not 0.1.
                normalAirControl = motor.airControl;
            }
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (motor && !motor.isGrounded)
            {
                airborne = true;
            }
            // Landing only ends the flight after a short minimum time, since the
            // body can still read grounded right after the launch.
            if ((airborne && motor && motor.isGrounded && age > minAirTime) || age > maxDuration)
            {
                // Removing the component ends the flight; OnDestroy clears the fall damage flag
                // it set and restores air control.
                Destroy(this);
            }
        }

        private void OnDestroy()
        {
            if (body && !wasSafe)
            {
                body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            }
            if (motor)
            {
                motor.airControl = normalAirControl;
            }
        }
    }
}
