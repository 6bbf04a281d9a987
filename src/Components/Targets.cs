using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    internal static class Targets
    {
        // Whether a living enemy hurtbox lies within the radius of the point.
        public static bool EnemyNear(GameObject self, TeamIndex team, Vector3 point,
            float radius)
        {
            // Null when self is null or has no health component, so no hurtbox is skipped as our
            // own.
            HealthComponent mine = self ? self.GetComponent<HealthComponent>() : null;
            Collider[] hits = Physics.OverlapSphere(point, radius,
                LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            foreach (Collider hit in hits)
            {
                HurtBox hurt = hit.GetComponent<HurtBox>();
                if (!hurt || !hurt.healthComponent || !hurt.healthComponent.alive
                        || hurt.healthComponent == mine
                        || !FriendlyFireManager.ShouldDirectHitProceed(hurt.healthComponent, team))
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        // The living enemy body closest to the aim direction, within range and
        // angle and in line of sight.
        public static CharacterBody UnderCrosshair(GameObject self, TeamIndex team,
            Ray aim, float range, float angle)
        {
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range,
                maxAngleFilter = angle,
            };
            search.RefreshCandidates();
            // The own body is removed after the refresh, so it can never be returned.
            search.FilterOutGameObject(self);
            // Results are sorted by angle, so the first living body with a body component is the
            // closest to the aim.
            foreach (HurtBox hurt in search.GetResults())
            {
                if (hurt && hurt.healthComponent && hurt.healthComponent.alive
                        && hurt.healthComponent.body)
                {
                    return hurt.healthComponent.body;
                }
            }
            return null;
        }

        // The first world or entity point the aim hits within the range,
        // ignoring this body; otherwise the point at full range.
        public static Vector3 AimPoint(GameObject self, Ray aim, float range)
        {
            RaycastHit hit;
            // CharacterRaycast skips hits on self, so the aim does not stop on the caster's own
            // colliders.
            if (Util.CharacterRaycast(self, aim, out hit, range,
                    LayerIndex.world.mask | LayerIndex.entityPrecise.mask,
                    QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return aim.GetPoint(range);
        }
    }
}
