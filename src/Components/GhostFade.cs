using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // GhostFade rides a VFX prefab: fade in, hold, fade out, with the Oni edge when the effect asks for it.
    public class GhostFade : MonoBehaviour
    {
        private static readonly int intensityId = Shader.PropertyToID("_Intensity");
        private const float fadeIn = 0.06f;

        /// <summary>
        /// Times are in seconds from Awake. After lifetime the fade stays at zero; this component
        /// never destroys its object.
        /// </summary>
        public float lifetime = 0.75f;
        public float fadeOut = 0.25f;
        private Renderer[] renderers;
        private MaterialPropertyBlock block;
        private float age;
        private bool oni;

        // The ride is appended at asset load, not at runtime.
        public static void AddTo(GameObject prefab, float lifetime, float fadeOut)
        {
            if (!prefab)
            {
                return;
            }
            // Each call adds another GhostFade to the prefab. Every copy writes _Intensity on the
            // same renderers.
            GhostFade fade = prefab.AddComponent<GhostFade>();
            fade.lifetime = lifetime;
            fade.fadeOut = fadeOut;
        }

        private void Awake()
        {
            renderers = GetComponentsInChildren<Renderer>(true);
            block = new MaterialPropertyBlock();
            // Apply runs at age 0, where the fade is 0, so the effect does not show at full
            // intensity before its first Update.
            Apply();
        }

        // The EffectComponent that spawns this has its effectData set by now (Awake does not).
        private void Start()
        {
            EffectComponent ec = GetComponent<EffectComponent>();
            oni = ec && ec.effectData != null && ec.effectData.genericUInt == OniEdge.flag;
        }

        private void Update()
        {
            age += Time.deltaTime;
            Apply();
        }

        // The Oni edge overrides each renderer's colours on the property block (OniEdge.Set), on top of
        // which this ride adds the fade.
        private void Apply()
        {
            // With the defaults 0.75 and 0.25: at age 0.03 the fade is 0.5, from 0.06 to 0.5 it is
            // 1, and at 0.625 it is 0.5 again. The Max stops a zero fadeOut from dividing by zero.
            float fade = Mathf.Clamp01(age / fadeIn) * Mathf.Clamp01((lifetime - age) / Mathf.Max(0.01f, fadeOut));
            block.SetFloat(intensityId, fade);
            foreach (Renderer r in renderers)
            {
                // Particle renderers are skipped, so particles neither fade nor take the Oni edge.
                if (r && !(r is ParticleSystemRenderer))
                {
                    if (oni)
                    {
                        // Each renderer starts from a clean block, so no colour carries to the next.
                        block.Clear();
                        block.SetFloat(intensityId, fade);
                        OniEdge.Set(block, r);
                    }
                    r.SetPropertyBlock(block);
                }
            }
        }
    }

    // The Oni edge itself: a pulsing crimson rim and a darkened body.
    public static class OniEdge
    {
        public const uint flag = 1u;   // EffectData.genericUInt == 1u reads as "red edge"
        private static readonly int rimId = Shader.PropertyToID("_RimColor");
        private static readonly int colorId = Shader.PropertyToID("_Color");

        private static readonly Color crimson = new Color(0.95f, 0.03f, 0.05f, 1f);
        private const float bodyDarken = 0.45f;
        private const float beat = 2.6f;   // the rim's pulse speed

        public static void Set(MaterialPropertyBlock block, Renderer renderer)
        {
            Material m = renderer.sharedMaterial;
            // Materials without _RimColor are left untouched, including their _Color.
            if (!m || !m.HasProperty(rimId))
            {
                return;
            }
            Color baseRim = m.GetColor(rimId);
            // The pulse runs from 0 to 1 at 2.6 rad/s, one beat about every 2.4 s. The rim
            // brightness swings from 0.4 to 1 times crimson.
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * beat);
            Color rim = crimson * Mathf.Lerp(0.4f, 1f, pulse);
            // The material's own alpha is kept, so transparency is unchanged.
            rim.a = baseRim.a;
            block.SetColor(rimId, rim);
            if (m.HasProperty(colorId))
            {
                Color baseColor = m.GetColor(colorId);
                // Example: a body colour of (1, 0.8, 0.6) becomes (0.45, 0.36, 0.27), with its
                // alpha kept.
                Color darkened = baseColor * bodyDarken;
                darkened.a = baseColor.a;
                block.SetColor(colorId, darkened);
            }
        }

        // Whether Sasuke currently holds the Oni power.
        public static bool Possessed(CharacterBody sasuke) => SasukeKizuna.OniFury(sasuke);
    }

    // Applies the Oni edge to an effect's renderers when its EffectData carries the flag.
    public class OniEdgeOnEffect : MonoBehaviour
    {
        private Renderer[] renderers;
        private MaterialPropertyBlock block;
        private bool oni;

        private void Start()
        {
            EffectComponent ec = GetComponent<EffectComponent>();
            // This reads effectData in Start for the same reason as GhostFade.Start.
            oni = ec && ec.effectData != null && ec.effectData.genericUInt == OniEdge.flag;
            if (!oni)
            {
                enabled = false;          // inert off the Oni path: the base style owns the material
                return;
            }
            renderers = GetComponentsInChildren<Renderer>(true);
            block = new MaterialPropertyBlock();
        }

        // Restyle every frame on top of whatever the property block already holds.
        private void LateUpdate()
        {
            foreach (Renderer r in renderers)
            {
                if (r && !(r is ParticleSystemRenderer))
                {
                    // Reading the block first keeps values other components set earlier in the
                    // frame, such as GhostFade's _Intensity.
                    r.GetPropertyBlock(block);
                    OniEdge.Set(block, r);
                    r.SetPropertyBlock(block);
                }
            }
        }
    }

    // Fades every renderer and light of a scenery object from full to zero, stops its particles from
    // emitting, then destroys it.
    public class SceneryFade : MonoBehaviour
    {
        private static readonly int intensityId = Shader.PropertyToID("_Intensity");

        private float duration = 1f;
        private float age;
        private Renderer[] renderers;
        private Light[] lights;
        private float[] lightLevels;
        private MaterialPropertyBlock block;

        public static void Begin(GameObject scenery, float seconds)
        {
            // A second Begin on the same object is ignored, and the first duration stands.
            if (!scenery || scenery.GetComponent<SceneryFade>())
            {
                return;
            }
            SceneryFade fade = scenery.AddComponent<SceneryFade>();
            // The floor of 0.05 s keeps age / duration finite.
            fade.duration = Mathf.Max(0.05f, seconds);
        }

        private void Awake()
        {
            renderers = GetComponentsInChildren<Renderer>(true);
            lights = GetComponentsInChildren<Light>(true);
            // Starting intensities are captured once, so each frame scales from the original level
            // and does not compound.
            lightLevels = new float[lights.Length];
            for (int i = 0; i < lights.Length; i++)
            {
                lightLevels[i] = lights[i].intensity;
            }
            block = new MaterialPropertyBlock();
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                // Live particles finish their lives, but they are removed with the object when the
                // fade ends.
                ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Example: with a 2 s duration, at age 0.5 s everything is at 0.75.
            float s = Mathf.Clamp01(1f - age / duration);
            block.SetFloat(intensityId, s);
            foreach (Renderer r in renderers)
            {
                if (r && !(r is ParticleSystemRenderer))
                {
                    r.SetPropertyBlock(block);
                }
            }
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i])
                {
                    lights[i].intensity = lightLevels[i] * s;
                }
            }
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }

    // Detaches the arrow and moves it from where it is to the target over the given time, then
    // destroys it. A visual only.
    public class ArrowShot : MonoBehaviour
    {
        public static void Loose(Transform arrow, Vector3 to, float duration)
        {
            if (!arrow)
            {
                return;
            }
            // The arrow keeps its world position, so it does not jump when it leaves its parent.
            arrow.SetParent(null, true);
            ArrowShot shot = arrow.gameObject.AddComponent<ArrowShot>();
            shot.from = arrow.position;
            shot.to = to;
            // The floor of 0.02 s keeps age / duration finite.
            shot.duration = Mathf.Max(0.02f, duration);
        }

        private Vector3 from, to;
        private float duration, age;

        private void Update()
        {
            age += Time.deltaTime;
            // Lerp clamps t to 1, so an overshooting frame places the arrow exactly on the target.
            transform.position = Vector3.Lerp(from, to, age / duration);
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }
}
