using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Per-body air combo state: a hit count, a spent flag and the time of the
    // last strike. Lives on the body so it outlasts the states that use it, and
    // is reset whenever the body is grounded.
    public class AirChain : MonoBehaviour
    {
        /// <summary>
        /// Negative infinity makes Striking false until the first strike, for any finite window.
        /// </summary>
        private float struck = float.NegativeInfinity;

        public int hits;
        public bool spent;
        private CharacterMotor motor;

        public static AirChain Get(GameObject body)
        {
            AirChain chain = body.GetComponent<AirChain>();
            // Reuses an existing chain so every state on the body shares one count.
            return chain ? chain : body.AddComponent<AirChain>();
        }

        // Records a strike at the current fixed time.
        public void Struck()
        {
            struck = Time.fixedTime;
        }

        // Whether a strike landed within the last seconds.
        public bool Striking(float seconds)
        {
            return Time.fixedTime - struck <= seconds;
        }

        // Whether the aim points below the horizon by at least degrees.
        public static bool LookingDown(Vector3 aim, float degrees)
        {
            // At 30 degrees the aim must have a y of at most -0.5 once normalized; a near-zero aim
            // never counts as looking down.
            return aim.sqrMagnitude > 0.0001f && aim.normalized.y <= -Mathf.Sin(degrees * Mathf.Deg2Rad);
        }

        private void Awake()
        {
            motor = GetComponent<CharacterMotor>();
        }

        private void FixedUpdate()
        {
            // Resets every fixed step while grounded, so hits only build up in one continuous
            // airtime.
            if (motor && motor.isGrounded)
            {
                hits = 0;
                spent = false;
                struck = float.NegativeInfinity;
            }
        }
    }
}
