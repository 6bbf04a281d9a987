using EntityStates;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo
{
    // Everything here is aesthetic and safe for a state to call. A missing model or child comes
    // back null rather than an error.
    internal static class PerfectFx
    {
        // Share of each requested amplitude that is actually shaken.
        private const float shakeShare = 0.5f;

        public static void Spawn(GameObject effect, Vector3 origin, Quaternion rotation, float scale, bool transmit = false)
        {
            if (effect)
            {
                // With transmit false the effect appears only on this machine; true sends it to
                // the other players.
                EffectManager.SpawnEffect(effect, new EffectData { origin = origin, rotation = rotation, scale = scale }, transmit);
            }
        }

        public static void Spawn(GameObject effect, Vector3 origin, float scale, bool transmit = false)
        {
            Spawn(effect, origin, Quaternion.identity, scale, transmit);
        }

        // A shake within the radius whose amplitude fades over its duration.
        public static void Shake(Vector3 at, float amplitude, float duration, float radius)
        {
            ShakeEmitter.CreateSimpleShakeEmitter(
                at,
                new Wave { amplitude = amplitude * shakeShare, frequency = 15f, cycleOffset = 0f },
                duration,
                radius,
                true);
        }

        public static Transform Anchor(BaseState state, string name)
        {
            // The state must already be entered, because this reads from its outer machine.
            return Anchor(state.outer.commonComponents.modelLocator, name);
        }

        public static Transform Anchor(ModelLocator locator, string name)
        {
            ChildLocator child = locator && locator.modelTransform
                ? locator.modelTransform.GetComponent<ChildLocator>()
                : null;
            return child ? child.FindChild(name) : null;
        }

        // The bone, or a point standing in for it when the model or the bone is gone.
        public static Vector3 Chest(BaseState state)
        {
            Transform anchor = Anchor(state, "SusanooChest");
            CharacterBody body = state.outer.commonComponents.characterBody;
            // Falls back to 3.5 units above the feet. The body itself must be present.
            return anchor ? anchor.position : body.footPosition + Vector3.up * 3.5f;
        }

        // A direction kept off the ground, falling back to the body's own when the look was
        // straight up or straight down.
        public static Vector3 Level(Vector3 direction, Vector3 fallback)
        {
            direction.y = 0f;
            // A squared length of 1e-4 means under 0.01 units across, for example a look almost
            // straight up.
            return direction.sqrMagnitude > 1e-4f ? direction.normalized : fallback;
        }

        // Where the camera is actually pointing, stopped by the world and not by a body.
        public static Vector3 WorldPoint(Ray ray, float range)
        {
            // Only the world layer is tested and triggers are ignored, so enemies and pickups
            // never stop the ray.
            if (Physics.Raycast(ray, out RaycastHit hit, range, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return ray.GetPoint(range);
        }

        // The surface under a point, so a blast is not left floating where the aim was. A point
        // with nothing beneath it comes back unchanged.
        public static Vector3 Ground(Vector3 point)
        {
            // Searches from 30 units above the point to 60 below it, and the first world surface
            // in that span wins.
            if (Physics.Raycast(point + Vector3.up * 30f, Vector3.down, out RaycastHit hit, 90f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return point;
        }

        // What the camera was pointed at, for a lock that has to lead somewhere. Line of sight
        // is required, so a target has to be both looked at and actually there.
        public static HurtBox Aimed(BaseState state, Ray aim, float range, float angle)
        {
            // Sorting by angle puts the target nearest the crosshair first.
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(state.GetTeam()),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                maxDistanceFilter = range,
                maxAngleFilter = angle,
                sortMode = BullseyeSearch.SortMode.Angle,
            };
            search.RefreshCandidates();
            // Removes the caster's own body from the results.
            search.FilterOutGameObject(state.outer.gameObject);

            // The first living target, or null when none is in range, in sight and within the
            // angle.
            return System.Linq.Enumerable.FirstOrDefault(search.GetResults(), box => box && box.healthComponent && box.healthComponent.alive);
        }

        // A bolt falling in from above onto a point.
        public static void SkyBolt(Vector3 at, float height, float width)
        {
            // The start sits up to a quarter of the height away. With a height of 40 it lands
            // anywhere within 10 units of the point 40 above.
            Vector3 from = at + Vector3.up * height + Random.insideUnitSphere * height * 0.25f;
            Survivors.SasukeRinnegan.Components.LightningBolt.Create(from, at, width, 0.3f, false, true);
            // A finer bolt over it.
            Survivors.SasukeRinnegan.Components.LightningBolt.Create(from, at, width * 0.45f, 0.22f, false, false);
        }
    }
}
