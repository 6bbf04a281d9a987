using EntityStates;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Holds the lightning effect and sound of a Chidori cast on the body, and
    // clears them once the Body machine is no longer in a Chidori state.
    public class SasukeCast : MonoBehaviour
    {
        public GameObject lightning;
        public Vector3 wallInto;

        // active only while the lightning belongs to a live cast.
        private bool active;
        private EntityStateMachine bodyMachine;

        // The cast's sound, held so it can be stopped when the cast is cleared.
        private uint chirp;

        public void Chirp(uint playingId)
        {
            chirp = playingId;
        }

        public static SasukeCast Get(GameObject body)
        {
            SasukeCast cast = body.GetComponent<SasukeCast>();
            return cast ? cast : body.AddComponent<SasukeCast>();
        }

        // Clears the previous cast and puts a fresh copy of the prefab on the
        // child the locator names, at its origin.
        public void Light(ChildLocator childLocator, GameObject prefab, string anchor)
        {
            Clear();
            // Clear runs before any check, so a failed lookup still removes the previous cast.
            Transform parent = childLocator ? childLocator.FindChild(anchor) : null;
            if (!parent || !prefab)
            {
                return;
            }
            lightning = Object.Instantiate(prefab, parent);
            lightning.transform.localPosition = Vector3.zero;
            lightning.transform.localRotation = Quaternion.identity;
            // Update only polls the Body machine while this is set, so no lightning means no
            // polling.
            active = true;
        }

        public void Clear()
        {
            if (lightning)
            {
                Destroy(lightning);
            }
            lightning = null;
            active = false;
            if (chirp != 0)
            {
                // The sound fades out over 150 milliseconds instead of cutting off.
                AkSoundEngine.StopPlayingID(chirp, 150, AkCurveInterpolation.AkCurveInterpolation_Linear);
            }
            chirp = 0;
        }

        private void Update()
        {
            if (!active)
            {
                return;
            }
            if (!bodyMachine)
            {
                // The Body machine is looked up once and cached; if it is missing the cast is
                // cleared at once.
                bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            }
            // Any Body state that is not a Chidori state ends the cast, including a state change
            // caused by death or stun.
            if (!bodyMachine || !(bodyMachine.state is IChidoriState))
            {
                Clear();
            }
        }

        private void OnDestroy()
        {
            // Ensures the effect and the sound do not outlive the body.
            Clear();
        }
    }
}
