using RoR2;
using System.Reflection;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // A scripted opening camera shot around a body. Once the local camera rig
    // that targets the body is found, it is overridden with shots sampled over
    // time around the body's feet along the entrance heading, scaled with the
    // model when close, pulled in off walls, and optionally leaning toward a
    // tracked point. Release hands the camera back.
    public class IntroCamera
    {
        // A keyframe: time, yaw in degrees around the entrance heading, camera
        // distance and height, look height, field of view and how far ahead of
        // the feet the pivot sits.
        public struct Shot
        {
            public float time;
            public float yaw;
            public float distance;
            public float height;
            public float look;
            public float fov;
            public float ahead;

            public Shot(float time, float yaw, float distance, float height,
                float look, float fov = 60f, float ahead = 0f)
            {
                this.time = time;
                this.yaw = yaw;
                this.distance = distance;
                this.height = height;
                this.look = look;
                this.fov = fov;
                this.ahead = ahead;
            }
        }

        // At or below this fade alpha the screen counts as clear.
        private const float clearEnough = 0.6f;
        // Looked up by reflection, since the fields may not be public.
        private static readonly FieldInfo fadeAlpha =
            typeof(FadeToBlackManager).GetField("alpha",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo lerpCameraState =
            typeof(CameraRigController).GetField("lerpCameraState",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        // True once no blackout is held and the screen fade, where it can be
        // read, is at most clearEnough.
        public static bool ScreenClear()
        {
            if (FadeToBlackManager.fadeCount > 0)
            {
                return false;
            }
            // With no readable alpha, no held fade counts as clear.
            return fadeAlpha == null || (float)fadeAlpha.GetValue(null) <= clearEnough;
        }

        private readonly GameObject body;
        private readonly Vector3 feet;
        private readonly Vector3 forward;
        private readonly Shot[] shots;
        private readonly float scale;

        // Up to this shot distance the shot scales fully with the model.
        private const float scaledUpTo = 4f;
        // From this shot distance on the shot is no longer scaled.
        private const float framedScale = 10f;

        private CameraRigController rig;
        private Stand stand;
        private bool released;
        private float time;

        // A point the shot aims toward instead of its own look point, blended
        // in by trackWeight.
        public Vector3 track;
        public float trackWeight;

        // shots sorted by time ascending; the last is held.
        public IntroCamera(GameObject body, Vector3 feet, Vector3 forward,
            params Shot[] shots)
        {
            this.body = body;
            this.feet = feet;
            forward.y = 0f;
            // The heading is flattened; a vertical or zero forward falls back to world forward.
            this.forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
            this.shots = shots;
            ModelLocator locator = body ? body.GetComponent<ModelLocator>() : null;
            // Only the model's height scale is used; no model means a scale of 1.
            scale = locator && locator.modelTransform ? locator.modelTransform.lossyScale.y : 1f;
        }

        // Advances the shot's time and, until a rig is held or the shot was
        // released, looks for the local rig on this body and overrides it.
        public void Update(float time)
        {
            this.time = time;
            // A rig is taken only once; after Release it is never taken again even if the shot
            // keeps updating.
            if (rig || released)
            {
                return;
            }
            foreach (CameraRigController candidate in CameraRigController.readOnlyInstancesList)
            {
                // Skips rigs already overridden and rigs only spectating the body, so only the
                // controlling player's camera is taken.
                if (candidate && candidate.target == body && !candidate.hasOverride && Own(candidate))
                {
                    rig = candidate;
                    // Fading is turned off on the rig while the shot holds it and turned back on
                    // at release.
                    rig.enableFading = false;
                    stand = Stand.Create(this, body);
                    // A blend of 0 cuts to the shot at once.
                    rig.SetOverrideCam(stand, 0f);
                    return;
                }
            }
        }

        // Whether the rig's viewer currently controls this body.
        private bool Own(CameraRigController candidate)
        {
            CharacterBody viewed = candidate.viewer ? candidate.viewer.GetCurrentBody() : null;
            return viewed && viewed.gameObject == body;
        }

        public void Release(float blend)
        {
            released = true;
            if (rig)
            {
                rig.enableFading = true;
                // Only hand back while our shot still holds the override.
                if (stand && rig.IsOverrideCam(stand))
                {
                    // The hand-back starts from the entrance heading, then the
                    // blend's start is set back to where the shot stood.
                    CameraState shotState = rig.currentCameraState;
                    // CameraState is a struct, so framed is a copy and shotState keeps the last
                    // shot pose.
                    CameraState framed = shotState;
                    framed.rotation = Quaternion.LookRotation(forward);
                    rig.currentCameraState = framed;
                    rig.SetOverrideCam(null, blend);
                    if (lerpCameraState != null)
                    {
                        // Sets the blend's start back to the shot pose, so the hand-back glides
                        // from where the camera stood; without the field it starts from the
                        // heading pose.
                        lerpCameraState.SetValue(rig, shotState);
                    }
                    // The current state is put back to the shot pose so that frame does not jump
                    // to the heading.
                    rig.currentCameraState = shotState;
                }
                rig = null;
            }
            if (stand)
            {
                // Destroying the stand also ends its link to the body.
                Object.Destroy(stand.gameObject);
            }
            stand = null;
        }

        private void GetCameraState(ref CameraState cameraState)
        {
            Shot shot = Sample(time);
            // Close shots scale with the model, far ones are left unscaled.
            float size = Mathf.Lerp(scale, 1f, Mathf.SmoothStep(0f, 1f,
                (shot.distance - scaledUpTo) / (framedScale - scaledUpTo)));
            Vector3 pivot = feet + forward * shot.ahead * size;
            Vector3 look = pivot + Vector3.up * shot.look * size;
            Vector3 ideal = pivot
                + (Quaternion.AngleAxis(shot.yaw, Vector3.up) * forward * shot.distance
                + Vector3.up * shot.height) * size;
            // Pull in to the wall when the world blocks the view, keeping a
            // minimum distance from the look point.
            Vector3 to = ideal - look;
            float gap = to.magnitude;
            if (gap > 0.01f && Physics.SphereCast(look, 0.3f, to / gap, out RaycastHit wall,
                    gap, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // Keeps the camera at least 0.8 from the look point even when the wall is closer.
                ideal = look + to / gap * Mathf.Max(0.8f, wall.distance);
            }
            // Lean the aim toward the tracked point.
            if (trackWeight > 0f)
            {
                // A weight of 1 or more aims straight at the tracked point.
                look = Vector3.Lerp(look, track, Mathf.Clamp01(trackWeight));
            }
            cameraState.position = ideal;
            // The aim leans toward the tracked point, but the position stays on the shot's path.
            cameraState.rotation = Quaternion.LookRotation(look - ideal);
            cameraState.fov = shot.fov;
        }

        private Shot Sample(float t)
        {
            if (shots.Length == 0)
            {
                // With no keyframes a fixed default shot is used.
                return new Shot(0f, 0f, 6f, 1.2f, 1f);
            }
            if (t <= shots[0].time)
            {
                return shots[0];
            }
            for (int i = 1; i < shots.Length; i++)
            {
                Shot to = shots[i];
                if (t < to.time)
                {
                    Shot from = shots[i - 1];
                    // SmoothStep eases each segment in and out; two keyframes at the same time are
                    // guarded against a divide by zero.
                    float a = Mathf.SmoothStep(0f, 1f, (t - from.time) / Mathf.Max(0.001f,
                        to.time - from.time));
                    return new Shot(t,
                        Mathf.Lerp(from.yaw, to.yaw, a),
                        Mathf.Lerp(from.distance, to.distance, a),
                        Mathf.Lerp(from.height, to.height, a),
                        Mathf.Lerp(from.look, to.look, a),
                        Mathf.Lerp(from.fov, to.fov, a),
                        Mathf.Lerp(from.ahead, to.ahead, a));
                }
            }
            // Past the last keyframe the last shot is held.
            return shots[shots.Length - 1];
        }

        // The camera provider for the shot, as a component that removes itself
        // once the body is gone. User look is blocked, user control allowed and
        // the HUD hidden while it holds the camera.
        private class Stand : MonoBehaviour, ICameraStateProvider
        {
            private IntroCamera owner;
            private GameObject body;

            public static Stand Create(IntroCamera owner, GameObject body)
            {
                Stand stand = new GameObject("IntroCamera").AddComponent<Stand>();
                stand.owner = owner;
                stand.body = body;
                return stand;
            }

            private void Update()
            {
                if (!body)
                {
                    // The stand removes itself with the body, so a dead body does not leave the
                    // camera held by a stale shot.
                    Destroy(gameObject);
                }
            }

            public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState)
            {
                owner.GetCameraState(ref cameraState);
            }

            public bool IsUserLookAllowed(CameraRigController cameraRigController) { return false; }
            /// <summary>
            /// Movement stays with the player while look and the HUD are held.
            /// </summary>
            public bool IsUserControlAllowed(CameraRigController cameraRigController) { return true; }
            public bool IsHudAllowed(CameraRigController cameraRigController) { return false; }
        }
    }
}
