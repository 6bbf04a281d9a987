using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Tilts the model about a point a little above its origin, following the parent's position and rotation, and eases the tilt in and out. It runs late, after the model has been placed for the frame.
    [DefaultExecutionOrder(10000)]
    public class ModelTilt : MonoBehaviour
    {
        const float pivotHeight = 0.9f;
        const float easeRate = 14f;
        const float maxPitch = 80f;

        Transform restParent;
        Quaternion target = Quaternion.identity;
        Quaternion current = Quaternion.identity;
        bool tilted;

        // Pitch in degrees about the model's x axis, clamped to the limit; zero eases the model back upright.
        public static void Set(GameObject bodyObject, float pitch)
        {
            var model = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            var tilt = model && model.modelTransform ? model.modelTransform.GetComponent<ModelTilt>() : null;
            if (tilt)
                tilt.target = Quaternion.Euler(Mathf.Clamp(pitch, -maxPitch, maxPitch), 0f, 0f);
        }

        // Pitch, in the Set convention, that points the model along a direction.
        public static float PitchOf(Vector3 direction)
        {
            if (direction.sqrMagnitude < 0.0001f) return 0f;
            // Looking upward gives a negative pitch, and level gives zero.
            return -Mathf.Asin(Mathf.Clamp(direction.normalized.y, -1f, 1f)) * Mathf.Rad2Deg;
        }

        void Awake()
        {
            // The parent at Awake is the anchor the tilt follows; if it is gone the component
            // turns itself off.
            restParent = transform.parent;
        }

        void LateUpdate()
        {
            if (!restParent)
            {
                enabled = false;
                return;
            }

            var rest = Quaternion.Angle(target, Quaternion.identity) < 0.1f;
            // Nothing is written while upright and at rest, leaving the model's normal placement
            // alone.
            if (!tilted && rest) return;

            // Frame-rate independent easing: each frame closes 1 - e^(-14·dt) of the gap, about
            // 21% at 60 fps.
            current = Quaternion.Slerp(current, target, 1f - Mathf.Exp(-easeRate * Time.deltaTime));
            if (rest && Quaternion.Angle(current, Quaternion.identity) < 0.5f)
            {
                // Back upright.
                current = Quaternion.identity;
                tilted = false;
                return;
            }
            tilted = true;

            // Rotate about the pivot, so the pivot itself stays in place.
            var pivot = Vector3.up * pivotHeight;
            restParent.GetPositionAndRotation(out Vector3 position, out Quaternion rotation);
            // The model is placed from the parent each frame, so the tilt never accumulates.
            transform.SetPositionAndRotation(position + rotation * (pivot - current * pivot), rotation * current);
        }
    }
}
