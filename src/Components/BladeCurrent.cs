using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    /// <summary>
    /// An electric current on the blade: while it is kept alive, the current prefab is spawned at the blade's
    /// center; when it lapses, its emitters, arcs, lines and lights are switched off and it is destroyed after
    /// a short fade. Visual-only, no gameplay effect.
    /// </summary>
    public class BladeCurrent : MonoBehaviour
    {
        /// <summary>Keeps the current on the blade for at least the given time.</summary>
        public static void Keep(GameObject bodyObject, float seconds)
        {
            var location = bodyObject ? bodyObject.GetComponent<RoR2.ModelLocator>() : null;
            var current = location && location.modelTransform ? location.modelTransform.GetComponent<BladeCurrent>() : null;
            if (!current) return;
            // Repeated calls only extend the current, never shorten it.
            current.until = Mathf.Max(current.until, Time.time + seconds);
            current.body = bodyObject;
        }

        private Transform blade;
        private GameObject current;
        private bool currentIsFire;
        private GameObject body;
        private float until;
        private const float fadeTime = 0.6f;

        private void Awake()
        {
            var locator = GetComponent<ChildLocator>();
            blade = locator ? locator.FindChild("BladeCenter") : null;
        }

        private void Update()
        {
            var prefab = SasukeAssets.bladeCurrentPrefab;
            bool wanted = Time.time < until && blade && prefab;
            // A fire current is also released; it is never replaced while wanted because
            // currentIsFire is reset at spawn.
            if (current && (!wanted || currentIsFire)) Release();
            if (wanted && !current)
            {
                current = Instantiate(prefab, blade);
                current.transform.localPosition = Vector3.zero;
                current.transform.localRotation = Quaternion.identity;
                currentIsFire = false;
            }
        }

        /// <summary>
        /// Switches the current off and destroys it once the remaining particles have had time to fade.
        /// </summary>
        private void Release()
        {
            // Emission stops but live particles are kept, so they fade during the delay before
            // destruction.
            foreach (var particles in current.GetComponentsInChildren<ParticleSystem>())
                particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            foreach (var lightning in current.GetComponentsInChildren<LightningArcs>()) lightning.enabled = false;
            foreach (var line in current.GetComponentsInChildren<LineRenderer>()) line.enabled = false;
            foreach (var light in current.GetComponentsInChildren<UnityEngine.Light>()) light.enabled = false;
            foreach (var flicker in current.GetComponentsInChildren<FireFlicker>()) flicker.enabled = false;
            // Destroyed after the fade; the field is cleared at once so a new current can spawn
            // meanwhile.
            Destroy(current, fadeTime);
            current = null;
        }

        private void OnDestroy()
        {
            if (current) Destroy(current);
        }
    }
}
