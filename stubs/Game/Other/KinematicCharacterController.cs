// Stand-in for the kinematic character motor under the game's CharacterMotor: its capsule and the unground timer only.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;
        // Seconds left during which the motor may not snap back to the ground (the game's CharacterMotor asks).
        float ungroundTimeLeft;
        public bool MustUnground() => ungroundTimeLeft > 0f;
        public void ForceUnground(float time = 0.1f) => ungroundTimeLeft = Mathf.Max(ungroundTimeLeft, time);
        public float CurrentCapsuleRadius => Capsule ? Capsule.radius : 0.5f;
        public float CurrentCapsuleHeight => Capsule ? Capsule.height : 2f;
        public float CurrentCapsuleYOffset => Capsule ? Capsule.center.y : 0f;
        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            if (!Capsule) Capsule = GetComponent<CapsuleCollider>();
            if (!Capsule) return;
            Capsule.radius = radius;
            Capsule.height = height;
            Capsule.center = new Vector3(0f, yOffset, 0f);
        }
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
        void FixedUpdate()
        {
            if (ungroundTimeLeft > 0f) ungroundTimeLeft = Mathf.Max(0f, ungroundTimeLeft - Time.fixedDeltaTime);
        }
    }
}
