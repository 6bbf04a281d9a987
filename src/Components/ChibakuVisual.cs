/*
 * Begin reuses the body's existing visual or adds one, destroys any earlier rock and spawns the
 * prefab at the core. Update then reads the body's caught-buff stack count, which ChibakuField
 * sets, and eases the rock toward the matching size.
 */
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // The Chibaku rock: a client-side visual at the field's core. It grows in over a short wind-up, scales
    // with the number of caught targets and turns slowly until it is cleared.
    public class ChibakuVisual : MonoBehaviour
    {
        private GameObject sphere;
        private Transform rock;
        private CharacterBody body;
        public Vector3 core;
        private float radius;
        private float grown;
        private float size;
        private float holdFor;

        public static ChibakuVisual Begin(GameObject bodyObject, Vector3 core, float radius, float holdFor)
        {
            ChibakuVisual visual = bodyObject.GetComponent<ChibakuVisual>();
            if (!visual)
            {
                visual = bodyObject.AddComponent<ChibakuVisual>();
            }
            visual.Clear();
            visual.core = core;
            visual.radius = radius;
            // The 0.5 floor keeps the grow time positive. Grow time is min(1.2, holdFor), so a
            // holdFor of 0.8 gives a 0.8 s grow.
            visual.holdFor = Mathf.Max(0.5f, holdFor);
            visual.grown = 0f;
            visual.body = bodyObject.GetComponent<CharacterBody>();
            visual.size = RockSize(0);

            if (SasukeAssets.chibakuPrefab)
            {
                visual.sphere = Object.Instantiate(SasukeAssets.chibakuPrefab, core, Quaternion.identity);
                // If the prefab has no "Rock" child, rock stays null and Update returns without
                // animating.
                visual.rock = visual.sphere.transform.Find("Rock");
            }
            return visual;
        }

        public static ChibakuVisual Of(GameObject bodyObject)
        {
            return bodyObject ? bodyObject.GetComponent<ChibakuVisual>() : null;
        }

        // The rock size for a number of caught targets (capped at five).
        public static float RockSize(int caught)
        {
            return SasukeStaticValues.chibakuBallEmpty + SasukeStaticValues.chibakuBallPerEnemy * Mathf.Clamp(caught, 0, SasukeStaticValues.chibakuBallMostEnemies);
        }

        void Update()
        {
            if (!sphere || !rock)
            {
                return;
            }

            // With holdFor 3 and 60 fps, each frame adds 1/72, so grown reaches 1 after 1.2 s.
            grown = Mathf.Min(1f, grown + Time.deltaTime / Mathf.Min(1.2f, holdFor));
            int caught = body && SasukeBuffs.chibakuCaughtBuff
                ? body.GetBuffCount(SasukeBuffs.chibakuCaughtBuff) : 0;
            // This exponential easing does not depend on frame rate: each frame closes 1 -
            // e^(-7·dt) of the gap, about 11% at 60 fps.
            size = Mathf.Lerp(size, RockSize(caught), 1f - Mathf.Exp(-7f * Time.deltaTime));
            // Scale starts at a quarter of size and reaches full size as grown goes from 0 to 1.
            rock.localScale = Vector3.one * (size * (0.25f + 0.75f * Mathf.SmoothStep(0f, 1f, grown)));
            rock.Rotate(Vector3.up, 20f * Time.deltaTime, Space.World);
        }

        public void Clear()
        {
            if (sphere) Object.Destroy(sphere);
            // Nulling sphere makes Update return early until the next Begin.
            sphere = null;
            rock = null;
        }
        void OnDestroy() => Clear();
    }
}
