// Stand-in for the game's attacks: blast, overlap (hit boxes), bullet, target search, hit boxes and hurt boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RoR2.Audio;
using R2API;

namespace RoR2
{
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    public partial class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal }
        internal static readonly List<HurtBox> live = new List<HurtBox>();
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public bool isSniperTarget;
        public DamageModifier damageModifier;
        public short indexInGroup = -1;
        public Collider collider => GetComponent<Collider>();

        void OnEnable() { if (!live.Contains(this)) live.Add(this); }
        void OnDisable() => live.Remove(this);

        internal bool Usable
        {
            get
            {
                if (!this || !isActiveAndEnabled) return false;
                var c = collider;
                return !c || c.enabled;
            }
        }

        internal Vector3 Closest(Vector3 to)
        {
            var c = collider;
            return c && c.enabled ? c.ClosestPoint(to) : transform.position;
        }

        internal Vector3 Center
        {
            get { var c = collider; return c ? c.bounds.center : transform.position; }
        }

        internal static HurtBox CreateDefault(CharacterBody body)
        {
            var go = new GameObject("HurtBox");
            go.layer = StandIn.Layers.EntityPrecise;
            go.transform.SetParent(body.transform, false);
            float foot = body.FootOffset();
            float height = foot > 0f ? foot * 2f : 1.8f;
            go.transform.localPosition = foot > 0f ? Vector3.zero : Vector3.up * (height * 0.5f);
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.radius = Mathf.Max(0.3f, body.radius);
            capsule.height = height;
            var box = go.AddComponent<HurtBox>();
            box.healthComponent = body.healthComponent;
            box.isBullseye = true;
            return box;
        }
    }

    public partial class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = Array.Empty<HurtBox>();
        public HurtBox mainHurtBox;
    }

    public partial class HitBox : MonoBehaviour { }

    public partial class HitBoxGroup : MonoBehaviour
    {
        public string groupName = "";
        public HitBox[] hitBoxes = Array.Empty<HitBox>();
    }

    internal static class AttackUtil
    {

        internal static void Deal(HealthComponent victim, DamageInfo info, HashSet<DamageAPI.ModdedDamageType> tags, GameObject hitEffectPrefab)
        {
            if (tags != null) DamageAPI.CopyInto(tags, info);
            victim.TakeDamage(info);
            GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
            if (hitEffectPrefab) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = info.position }, true);
        }
    }

    public partial class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public enum LoSType { None, NearestHit }
        public struct HitPoint { public HurtBox hurtBox; public Vector3 hitPosition; public Vector3 hitNormal; public float distanceSqr; }
        public struct Result { public int hitCount; public HitPoint[] hitPoints; }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public LoSType losType = LoSType.NearestHit;
        public ProcChainMask procChainMask;
        internal readonly HashSet<DamageAPI.ModdedDamageType> moddedDamageTypes = new HashSet<DamageAPI.ModdedDamageType>();

        float Falloff(float distance)
        {
            float t = radius > 0f ? Mathf.Clamp01(distance / radius) : 0f;
            switch (falloffModel)
            {
                case FalloffModel.Linear: return 1f - t * 0.75f;
                case FalloffModel.SweetSpot: return t <= 0.25f ? 1f : 0.25f;
                default: return 1f;
            }
        }

        public Result Fire()
        {
            var nearest = new Dictionary<HealthComponent, HitPoint>();
            foreach (var col in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                var box = col ? col.GetComponent<HurtBox>() : null;
                if (!box || !box.Usable || !box.healthComponent) continue;
                Vector3 at = col.ClosestPoint(position);
                float d2 = (at - position).sqrMagnitude;
                if (nearest.TryGetValue(box.healthComponent, out var have) && have.distanceSqr <= d2) continue;
                Vector3 n = at - position;
                nearest[box.healthComponent] = new HitPoint { hurtBox = box, hitPosition = at, hitNormal = n.sqrMagnitude > 1e-8f ? n.normalized : Vector3.up, distanceSqr = d2 };
            }
            var hits = new List<HitPoint>();
            foreach (var kv in nearest.OrderBy(k => k.Value.distanceSqr))
            {
                var hc = kv.Key;
                if (!hc || !hc.alive) continue;
                bool self = attacker && hc.gameObject == attacker;
                if (self && attackerFiltering == AttackerFiltering.NeverHitSelf) continue;
                bool teamOk = self ? attackerFiltering == AttackerFiltering.AlwaysHitSelf || attackerFiltering == AttackerFiltering.AlwaysHit
                                   : attackerFiltering == AttackerFiltering.AlwaysHit || FriendlyFireManager.ShouldSplashHitProceed(hc, teamIndex);
                if (!teamOk) continue;
                var hp = kv.Value;
                if (losType == LoSType.NearestHit && Physics.Linecast(position, hp.hitPosition, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                float dist = Mathf.Sqrt(hp.distanceSqr);
                float f = Falloff(dist);
                Vector3 away = hc.body ? hc.body.corePosition - position : hp.hitPosition - position;
                var info = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * f,
                    crit = crit,
                    position = hp.hitPosition,
                    force = (away.sqrMagnitude > 1e-8f ? away.normalized : Vector3.up) * baseForce * f + bonusForce,
                    procCoefficient = procCoefficient,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    inflictedHurtbox = hp.hurtBox,
                    procChainMask = procChainMask,
                };
                AttackUtil.Deal(hc, info, moddedDamageTypes, null);
                hits.Add(hp);
            }
            StandIn.Events.Log("attack", $"blast by {(attacker ? attacker.name : "world")} at {position} r {radius:0.##}: {hits.Count} hit");
            return new Result { hitCount = hits.Count, hitPoints = hits.ToArray() };
        }
    }

    public partial class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public float damage;
        public float procCoefficient = 1f;
        public GameObject hitEffectPrefab;
        public Vector3 forceVector;
        public float pushAwayForce;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();
        internal readonly HashSet<DamageAPI.ModdedDamageType> moddedDamageTypes = new HashSet<DamageAPI.ModdedDamageType>();


        /// <summary>
        /// Hurt boxes count as inside when their closest point to the hit box center, or their own
        /// center, lies within the hit box's rotated and scaled unit cube; the game instead queries
        /// the physics engine with an overlap box for each hit box.
        /// </summary>
        static bool Inside(HurtBox box, Transform hitBox)
        {
            Vector3 center = hitBox.position;
            Quaternion rot = hitBox.rotation;
            Vector3 s = hitBox.lossyScale;
            Vector3 half = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;
            Quaternion inv = Quaternion.Inverse(rot);
            foreach (var p in new[] { box.Closest(center), box.Center })
            {
                Vector3 l = inv * (p - center);
                if (Mathf.Abs(l.x) <= half.x + 1e-4f && Mathf.Abs(l.y) <= half.y + 1e-4f && Mathf.Abs(l.z) <= half.z + 1e-4f) return true;
            }
            return false;
        }

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            var found = new Dictionary<HealthComponent, HurtBox>();
            foreach (var hb in hitBoxGroup.hitBoxes)
            {
                if (!hb || !hb.gameObject.activeInHierarchy) continue;
                foreach (var box in HurtBox.live.ToArray())
                {
                    if (!box.Usable || !box.healthComponent || found.ContainsKey(box.healthComponent)) continue;
                    if (Inside(box, hb.transform)) found[box.healthComponent] = box;
                }
            }
            bool any = false;
            foreach (var kv in found)
            {
                var hc = kv.Key;
                if (!hc || !hc.alive || ignoredHealthComponentList.Contains(hc)) continue;
                bool self = attacker && hc.gameObject == attacker;
                if (self && attackerFiltering != AttackerFiltering.AlwaysHitSelf) continue;
                if (!self && attackerFiltering != AttackerFiltering.AlwaysHit && !FriendlyFireManager.ShouldDirectHitProceed(hc, teamIndex)) continue;
                ignoredHealthComponentList.Add(hc);
                Vector3 at = kv.Value.Center;
                Vector3 from = attacker ? attacker.transform.position : hitBoxGroup.transform.position;
                Vector3 away = (hc.body ? hc.body.corePosition : at) - from;
                away.y = 0f;
                var info = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    position = at,
                    force = forceVector + (away.sqrMagnitude > 1e-8f ? away.normalized : Vector3.zero) * pushAwayForce,
                    procCoefficient = procCoefficient,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    inflictedHurtbox = kv.Value,
                    procChainMask = procChainMask,
                };
                AttackUtil.Deal(hc, info, moddedDamageTypes, hitEffectPrefab);
                if (impactSound != NetworkSoundEventIndex.Invalid) EntitySoundManager.EmitSoundServer(impactSound, hc.gameObject);
                hitResults?.Add(kv.Value);
                any = true;
            }
            return any;
        }
    }

    public partial class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }
        public struct BulletHit
        {
            public Vector3 direction;
            public Vector3 point;
            public float distance;
            public Collider collider;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
        }
        public delegate bool FilterCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);
        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector = Vector3.forward;
        public float minSpread, maxSpread;
        public uint bulletCount = 1;
        public float damage;
        public float procCoefficient = 1f;
        public float radius;
        public float maxDistance = 200f;
        /// <summary>
        /// Never read in this stub, so hits always come from plain ray or sphere casts; the game's
        /// BulletAttack uses this flag to change how collisions are resolved.
        /// </summary>
        public bool smartCollision;
        public LayerMask stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public LayerMask hitMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public float force;
        public bool isCrit;
        public GameObject hitEffectPrefab;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public ProcChainMask procChainMask;
        public FilterCallback filterCallback = defaultFilterCallback;
        public HitCallback hitCallback = defaultHitCallback;
        internal readonly HashSet<DamageAPI.ModdedDamageType> moddedDamageTypes = new HashSet<DamageAPI.ModdedDamageType>();

        public static readonly FilterCallback defaultFilterCallback = DefaultFilter;
        public static readonly HitCallback defaultHitCallback = DefaultHit;

        static bool DefaultFilter(BulletAttack attack, ref BulletHit hit)
            => !(attack.owner && hit.entityObject == attack.owner);

        static bool DefaultHit(BulletAttack attack, ref BulletHit hit)
        {
            var hc = hit.hitHurtBox ? hit.hitHurtBox.healthComponent : null;
            if (attack.hitEffectPrefab && hit.collider) EffectManager.SpawnEffect(attack.hitEffectPrefab, new EffectData { origin = hit.point }, true);
            if (!hc || !hc.alive) return false;
            var team = TeamComponent.GetObjectTeam(attack.owner);
            if (!FriendlyFireManager.ShouldDirectHitProceed(hc, team)) return false;
            float f = 1f;
            if (attack.falloffModel == FalloffModel.DefaultBullet) f = 0.5f + Mathf.Clamp01(Mathf.InverseLerp(60f, 25f, hit.distance)) * 0.5f;
            else if (attack.falloffModel == FalloffModel.Buckshot) f = 0.25f + Mathf.Clamp01(Mathf.InverseLerp(25f, 7f, hit.distance)) * 0.75f;
            var info = new DamageInfo
            {
                attacker = attack.owner,
                inflictor = attack.weapon,
                damage = attack.damage * f,
                crit = attack.isCrit,
                position = hit.point,
                force = hit.direction * attack.force,
                procCoefficient = attack.procCoefficient,
                damageType = attack.damageType,
                damageColorIndex = attack.damageColorIndex,
                inflictedHurtbox = hit.hitHurtBox,
                procChainMask = attack.procChainMask,
            };
            AttackUtil.Deal(hc, info, attack.moddedDamageTypes, null);
            return true;
        }

        Vector3 Spread()
        {
            Vector3 dir = aimVector.sqrMagnitude > 1e-8f ? aimVector.normalized : Vector3.forward;
            if (maxSpread <= 0f) return dir;
            float angle = UnityEngine.Random.Range(minSpread, maxSpread);
            float roll = UnityEngine.Random.Range(0f, 360f);
            Vector3 side = Vector3.Cross(dir, Mathf.Abs(dir.y) > 0.99f ? Vector3.right : Vector3.up).normalized;
            return Quaternion.AngleAxis(roll, dir) * (Quaternion.AngleAxis(angle, side) * dir);
        }

        /// <summary>
        /// This stub only casts and deals damage; unlike the game's BulletAttack, it spawns no
        /// tracer effect.
        /// </summary>
        public void Fire()
        {
            int total = 0;
            for (uint i = 0; i < bulletCount; i++)
            {
                Vector3 dir = Spread();
                int mask = hitMask | stopperMask;
                var casts = radius > 0f
                    ? Physics.SphereCastAll(origin, radius, dir, maxDistance, mask, QueryTriggerInteraction.Collide)
                    : Physics.RaycastAll(new Ray(origin, dir), maxDistance, mask, QueryTriggerInteraction.Collide);
                var struck = new HashSet<GameObject>();
                foreach (var c in casts.OrderBy(h => h.distance))
                {
                    if (!c.collider) continue;
                    var box = c.collider.GetComponent<HurtBox>();
                    if (box && !box.Usable) continue;
                    var hit = new BulletHit
                    {
                        direction = dir,
                        point = c.distance <= 0f ? c.collider.ClosestPoint(origin) : c.point,
                        distance = c.distance,
                        collider = c.collider,
                        hitHurtBox = box,
                        entityObject = box && box.healthComponent ? box.healthComponent.gameObject : c.collider.gameObject,
                    };
                    int layerBit = 1 << c.collider.gameObject.layer;
                    if ((hitMask.value & layerBit) != 0 && !(hit.entityObject && struck.Contains(hit.entityObject)) && (filterCallback ?? defaultFilterCallback)(this, ref hit))
                    {
                        if (hit.entityObject) struck.Add(hit.entityObject);
                        if ((hitCallback ?? defaultHitCallback)(this, ref hit)) total++;
                    }
                    if ((stopperMask.value & layerBit) != 0 && !(owner && hit.entityObject == owner)) break;
                }
            }
            StandIn.Events.Log("attack", $"bullet by {(owner ? owner.name : "world")} from {origin}: {total} hit");
        }
    }

    public partial class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public TeamMask teamMaskFilter = TeamMask.GetEnemyTeams(TeamIndex.None);
        public bool filterByLoS = true;
        public Vector3 searchOrigin;
        public Vector3 searchDirection = Vector3.forward;
        public SortMode sortMode = SortMode.Distance;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        struct Candidate { public HurtBox box; public float distance; public float angle; }
        List<Candidate> candidates = new List<Candidate>();

        public void RefreshCandidates()
        {
            candidates = new List<Candidate>();
            Vector3 dir = searchDirection.sqrMagnitude > 1e-8f ? searchDirection.normalized : Vector3.forward;
            // Only hurt boxes that belong to registered CharacterBody instances are considered
            // here, at most one per body; the game's BullseyeSearch walks its global list of
            // bullseye hurt boxes instead.
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                var team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
                if (!teamMaskFilter.HasTeam(team)) continue;
                HurtBox pick = null;
                var group = body.hurtBoxGroup;
                if (group && group.hurtBoxes != null)
                    foreach (var b in group.hurtBoxes) if (b && b.isBullseye && b.Usable) { pick = b; break; }
                if (!pick) pick = body.mainHurtBox;
                if (!pick || !pick.Usable) continue;
                Vector3 to = pick.Center - searchOrigin;
                float d = to.magnitude;
                if (d > maxDistanceFilter) continue;
                float a = d > 1e-5f ? Vector3.Angle(dir, to) : 0f;
                if (a > maxAngleFilter) continue;
                if (filterByLoS && Physics.Linecast(searchOrigin, pick.Center, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                candidates.Add(new Candidate { box = pick, distance = d, angle = a });
            }
            switch (sortMode)
            {
                case SortMode.Distance: candidates = candidates.OrderBy(c => c.distance).ToList(); break;
                case SortMode.Angle: candidates = candidates.OrderBy(c => c.angle).ToList(); break;
                case SortMode.DistanceAndAngle: candidates = candidates.OrderBy(c => c.distance * (1f + c.angle / 30f)).ToList(); break;
            }
        }

        public void FilterOutGameObject(GameObject gameObject)
        {
            candidates.RemoveAll(c => !c.box || (c.box.healthComponent && c.box.healthComponent.gameObject == gameObject));
        }

        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.box).ToArray();
    }
}
