using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Lets a trail emit for emitFor seconds, then stops it and destroys the
    // object once the trail's segments have faded out.
    public class FadingTrail : MonoBehaviour
    {
        public float emitFor = 0.4f;

        private TrailRenderer trail;
        private float age;

        private void Awake()
        {
            trail = GetComponent<TrailRenderer>();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (!trail || age < emitFor)
            {
                return;
            }
            trail.emitting = false;
            // Waiting trail.time past the stop lets the last segment fade fully; with emitFor 0.4
            // and time 0.5 the object goes at 0.9 seconds.
            if (age > emitFor + trail.time)
            {
                Destroy(gameObject);
            }
        }
    }
}
