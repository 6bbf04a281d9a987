using UnityEngine;
using RoR2;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // The six-armed Susanoo, worn behind the body for a held shot: it rises and fades in, plays its Draw for the
    // length of the hold, pulls just before the end, and is loosed or faded back out when cleared.
    public class IndraSusanoo : MonoBehaviour {
        const float riseTime = 0.30f;   // feet follow the scale up as it widens
        const float riseFrom = 3.5f;    // and stand that far below the ground as it opens
        const float drawLength = 1.2666667f;
        const float pullLength = 0.3f;  // the pull that hands off to the hold, whatever the draw is for
        const float tiltShare = 0.6f;

        #region lifecycle
        static readonly int intensityId = Shader.PropertyToID("_Intensity");
        const float tiltMost = 22f; // a steeper aim tilts the model no further

        CharacterBody body;
        GameObject susanoo;
        Animator animator;
        Transform bowHand;          // what the arrow leaves from
        Renderer[] renderers;
        MaterialPropertyBlock block;
        float age, drawFor;
        bool pulled, loosed;
        CameraTargetParams cameraParams;
        CameraTargetParams.CameraParamsOverrideHandle cameraHandle;
        bool cameraDrawn;
        float scale = 1f;           // how far this worn Susanoo is scaled

        public static IndraSusanoo Of(GameObject bodyObject)
            => bodyObject ? bodyObject.GetComponent<IndraSusanoo>() : null;

        // Held open for drawDuration seconds. With ownCamera the camera is pulled back through its own override
        // for as long as the Susanoo stands; the mesh stands either way.
        public static IndraSusanoo Begin(GameObject bodyObject, float drawDuration, bool ownCamera, float size = 1f) {
            IndraSusanoo s = bodyObject.GetComponent<IndraSusanoo>();
            if (!s) s = bodyObject.AddComponent<IndraSusanoo>();
            s.Clear(0.15f);                     // a Re-Draw during the fade-in replaces rather than stacks
            s.body = bodyObject.GetComponent<CharacterBody>();
            s.age = 0f;
            s.drawFor = Mathf.Max(0.3f, drawDuration); // long enough that the pull still fits inside
            s.pulled = s.loosed = false;
            s.scale = Mathf.Max(0.1f, size);

            if (SasukeAssets.indraSusanooPrefab) {
                s.susanoo = Object.Instantiate(SasukeAssets.indraSusanooPrefab);
                s.susanoo.transform.localScale *= s.scale;
                s.animator = s.susanoo.GetComponentInChildren<Animator>();
                s.bowHand = s.susanoo.transform.Find("BowHand");
                s.renderers = s.susanoo.GetComponentsInChildren<Renderer>(true);
                s.block = new MaterialPropertyBlock();
                if (s.animator) {
                    // Stretches the Draw so it ends exactly when the pull begins. With
                    // drawDuration 1.0 the speed is 1.2666667 / 0.7, about 1.81. The 0.1 floor
                    // only matters at the 0.3 minimum hold.
                    s.animator.speed = drawLength / Mathf.Max(0.1f, s.drawFor - pullLength);
                    s.animator.Play("Draw", 0, 0f);
                }
                s.Place();
                // Starts fully transparent. LateUpdate raises the intensity over riseTime.
                s.Fade(0f);
            }

            if (ownCamera) s.DrawCameraBack(bodyObject);
            return s;
        }

        public static void End(GameObject bodyObject, float seconds) {
            var s = Of(bodyObject);
            if (s) s.Clear(seconds);
        }

        // Where the arrow leaves from: the model's bow hand, else above the body's core.
        public Vector3 ArrowFrom {
            get => bowHand ? bowHand.position : (body ? body.corePosition + Vector3.up * 4f : transform.position);
        }
        #endregion

        public void Loose() {
            loosed = true;
            // Setting loosed also keeps LateUpdate from starting the Pull afterwards.
            if (animator) { animator.speed = 1f; animator.CrossFadeInFixedTime("Loose", 0.03f); }
        }

        #region held camera
        void DrawCameraBack(GameObject bodyObject) {
            cameraParams = bodyObject.GetComponent<CameraTargetParams>();
            // Only one override is held at a time. Begin clears first, so a re-Draw drops the old
            // handle before adding a new one.
            if (!cameraParams || !cameraParams.cameraParams || cameraDrawn) return;
            CharacterCameraParamsData data = cameraParams.cameraParams.data;
            // Keeps the body's own camera data and moves only the ideal position, back and up.
            data.idealLocalCameraPos = new Vector3(SasukeStaticValues.indraCameraSide, SasukeStaticValues.indraCameraHeight, SasukeStaticValues.indraCameraDepth);
            cameraHandle = cameraParams.AddParamsOverride(
                new CameraTargetParams.CameraParamsOverrideRequest { cameraParamsData = data, priority = 0.7f }, 0.35f);
            cameraDrawn = true;
        }

        void Clear(float seconds) {
            if (susanoo) SceneryFade.Begin(susanoo, seconds);
            // The fading object now belongs to SceneryFade. Nulling it here stops LateUpdate from
            // placing it or triggering the pull.
            susanoo = null; animator = null; bowHand = null;
            if (cameraDrawn && cameraParams) cameraParams.RemoveParamsOverride(cameraHandle, seconds);
            cameraDrawn = false;
        }
        #endregion

        void LateUpdate() {
            if (!susanoo) return;
            age += Time.deltaTime;

            // Fires once, pullLength seconds before the hold ends, unless the shot was already
            // loosed.
            if (!pulled && !loosed && animator && age >= drawFor - pullLength) {
                pulled = true;
                animator.speed = 1f;
                animator.CrossFadeInFixedTime("Pull", 0.08f);
            }

            Place();
            // Runs a little past riseTime so a frame after 0.3 s writes full intensity. After 0.4
            // s the block is left alone.
            if (age <= 0.4f) Fade(Mathf.Clamp01(age / riseTime));
        }

        // Feet behind the walker's, facing where he aims, tilted with the aim's pitch.
        void Place() {
            if (!body) return;
            Vector3 aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            Vector3 flat = new Vector3(aim.x, 0f, aim.z);
            // A near-vertical aim has no horizontal part, and LookRotation needs a non-zero
            // direction.
            flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : body.transform.forward;
            // Straight up (aim.y = 1) gives -90 * 0.6 = -54 degrees, clamped to -22.
            float tilt = Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(aim.y, -1f, 1f)) * Mathf.Rad2Deg * tiltShare, -tiltMost, tiltMost);

            // The feet start riseFrom (scaled) below ground and rise along (1 - t)^2 to stand where placed.
            float t = Mathf.Clamp01(age / riseTime), riseNow = riseFrom * scale * (1f - t) * (1f - t);
            // Halfway through the rise, (1 - 0.5)^2 = 0.25, so at scale 1 the feet are 0.875 below
            // and 2.6 behind.
            susanoo.transform.SetPositionAndRotation(
                body.footPosition - flat * SasukeStaticValues.indraBehind * scale - Vector3.up * riseNow, Quaternion.LookRotation(flat) * Quaternion.Euler(tilt, 0f, 0f));
        }

        // Every renderer but particles and lines fades together through the shader's intensity property.
        void Fade(float intensity) {
            if (renderers == null) return;
            block.SetFloat(intensityId, intensity);
            foreach (Renderer r in renderers)
                if (r && r is not ParticleSystemRenderer && r is not LineRenderer) r.SetPropertyBlock(block);
        }

        /// <summary>
        /// Releases the camera override even if the component goes away without an End.
        /// </summary>
        void OnDestroy() => Clear(0.2f);
    }
}
