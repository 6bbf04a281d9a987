using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // The statue that draws its bow behind the body: spawned by Begin, played
    // through its Draw, Pull and Loose animations, placed behind the body along
    // its aim every frame, faded in as it rises, and handed to the scenery fade
    // when it ends. Optionally pulls the body's camera back during the draw.
    public class IndraSusanoo : MonoBehaviour
    {
        private const float riseTime = 0.3f;

        // How far below its place the statue starts before rising into view.
        private const float riseFrom = 3.5f;

        // Length of the Draw clip at normal speed.
        private const float drawLength = 76f / 60f;
        private const float pullLength = 0.3f;

        // Share of the aim's pitch the statue tilts by, and the most it tilts.
        private const float tiltShare = 0.6f;
        private const float tiltMost = 22f;

        private RoR2.CharacterBody body;
        private GameObject susanoo;
        private Animator animator;
        private Transform bowHand;
        private Renderer[] renderers;
        private MaterialPropertyBlock block;
        private float age;
        private float drawFor;
        private bool pulled;
        private bool loosed;
        private static readonly int intensityId = Shader.PropertyToID("_Intensity");

        public static IndraSusanoo Of(GameObject bodyObject)
        {
            return bodyObject ? bodyObject.GetComponent<IndraSusanoo>() : null;
        }

        public static IndraSusanoo Begin(GameObject bodyObject, float drawDuration, bool ownCamera)
        {
            IndraSusanoo indra = bodyObject.GetComponent<IndraSusanoo>();
            if (!indra)
            {
                indra = bodyObject.AddComponent<IndraSusanoo>();
            }
            // Any statue from an earlier cast is faded out quickly before the new one spawns.
            indra.Clear(0.15f);
            indra.body = bodyObject.GetComponent<RoR2.CharacterBody>();
            indra.age = 0f;
            // The draw lasts at least as long as the pull, so the draw share is never negative.
            indra.drawFor = Mathf.Max(pullLength, drawDuration);
            indra.pulled = indra.loosed = false;
            if (SasukeAssets.indraSusanooPrefab)
            {
                indra.susanoo = Object.Instantiate(SasukeAssets.indraSusanooPrefab);
                indra.animator = indra.susanoo.GetComponentInChildren<Animator>();
                indra.bowHand = indra.susanoo.transform.Find("BowHand");
                indra.renderers = indra.susanoo.GetComponentsInChildren<Renderer>(true);
                indra.block = new MaterialPropertyBlock();
                if (indra.animator)
                {
                    // The Draw clip is stretched to fill the time before the pull.
                    indra.animator.speed = drawLength / Mathf.Max(0.1f, indra.drawFor - pullLength);
                    indra.animator.Play("Draw", 0, 0f);
                }
                indra.Place();
                // Starts invisible so the first frame does not pop in before the rise.
                indra.Fade(0f);
            }
            if (ownCamera)
            {
                indra.DrawCameraBack(bodyObject);
            }
            return indra;
        }

        public static void End(GameObject bodyObject, float seconds)
        {
            IndraSusanoo indra = Of(bodyObject);
            if (indra)
            {
                indra.Clear(seconds);
            }
        }

        // The loosed arrow's spawn: the hand holding the bow.
        public Vector3 ArrowFrom
        {
            get
            {
                if (!bowHand)
                {
                    // Without a hand the arrow starts 4 above the body's core, or at this
                    // component without a body.
                    return body ? body.corePosition + Vector3.up * 4f : transform.position;
                }
                return bowHand.position;
            }
        }

        public void Loose()
        {
            loosed = true;
            if (animator)
            {
                // Loose plays at normal speed, ending the stretch from the draw.
                animator.speed = 1f;
                animator.CrossFadeInFixedTime("Loose", 0.03f);
            }
        }

        private bool cameraDrawn;
        private RoR2.CameraTargetParams cameraParams;
        private RoR2.CameraTargetParams.CameraParamsOverrideHandle cameraHandle;

        // Pulls the body's camera back and up through a camera params override,
        // removed again when the statue is cleared.
        private void DrawCameraBack(GameObject bodyObject)
        {
            cameraParams = bodyObject.GetComponent<RoR2.CameraTargetParams>();
            // Only one override is held at a time; a second request while drawn does nothing.
            if (!cameraParams || !cameraParams.cameraParams || cameraDrawn)
            {
                return;
            }
            RoR2.CharacterCameraParamsData authored = cameraParams.cameraParams.data;
            RoR2.CharacterCameraParamsData pulled = authored;
            // Only the camera position changes; the other authored parameters are kept.
            pulled.idealLocalCameraPos = new Vector3(5f, riseFrom, -18f);
            cameraHandle = cameraParams.AddParamsOverride(new RoR2.CameraTargetParams.CameraParamsOverrideRequest
            {
                cameraParamsData = pulled,
                priority = 0.7f,
            },
            0.35f);
            cameraDrawn = true;
        }

        private void Clear(float seconds)
        {
            if (susanoo)
            {
                // The scenery fade takes over the statue, so it is not destroyed here.
                SceneryFade.Begin(susanoo, seconds);
            }
            susanoo = null;
            animator = null;
            bowHand = null;
            if (cameraDrawn && cameraParams)
            {
                // The override eases out over 0.6 seconds.
                cameraParams.RemoveParamsOverride(cameraHandle, 0.6f);
            }
            cameraDrawn = false;
        }

        private void LateUpdate()
        {
            if (!susanoo)
            {
                return;
            }
            age += Time.deltaTime;
            // The pull starts pullLength before the draw ends, and never after Loose.
            if (!pulled && !loosed && animator && age >= drawFor - pullLength)
            {
                pulled = true;
                animator.speed = 1f;
                animator.CrossFadeInFixedTime("Pull", 0.08f);
            }
            Place();
            // Fading stops a little after the rise so the last frame reaches full intensity.
            if (age <= riseTime + 0.1f)
            {
                Fade(Mathf.Clamp01(age / 0.3f));
            }
        }

        private void Place()
        {
            if (!body)
            {
                return;
            }
            Vector3 aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            Vector3 flat = new Vector3(aim.x, 0f, aim.z);
            flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : body.transform.forward;
            // The statue stands behind the body facing the flat aim, pitched by
            // part of the aim's pitch, and rises from below over riseTime.
            float tilt = Mathf.Clamp(-Mathf.Asin(Mathf.Clamp(aim.y, -1f, 1f)) * Mathf.Rad2Deg * tiltShare, -tiltMost, tiltMost);
            float risen = Mathf.Clamp01(age / riseTime);
            // Squared easing rises fast, then settles; at half of riseTime the statue is still
            // 0.875 below.
            float rise = riseFrom * (1f - risen) * (1f - risen);
            // The statue stands 2.6 behind the feet, opposite the flat aim.
            susanoo.transform.SetPositionAndRotation(body.footPosition - flat * 2.6f - Vector3.up * rise, Quaternion.LookRotation(flat) * Quaternion.Euler(tilt, 0f, 0f));
        }

        private void Fade(float intensity)
        {
            if (renderers == null)
            {
                return;
            }
            block.SetFloat(intensityId, intensity);
            foreach (Renderer renderer in renderers)
            {
                // Particle and line renderers keep their own properties and are left unfaded.
                if (renderer && !(renderer is ParticleSystemRenderer) && !(renderer is LineRenderer))
                {
                    renderer.SetPropertyBlock(block);
                }
            }
        }

        private void OnDestroy()
        {
            Clear(0.2f);
        }
    }
}
