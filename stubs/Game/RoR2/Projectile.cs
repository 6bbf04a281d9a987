// Stand-in for the game's projectiles: controller, damage, manager (live clones that fly and hit), impact behaviours.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Projectile
{
    public partial struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
    }

    public interface IProjectileImpactBehavior { void OnProjectileImpact(ProjectileImpactInfo impactInfo); }

    public partial struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public float force;
        public bool crit;
        public float speedOverride;
        public bool useSpeedOverride;
    }

    public partial class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public float procCoefficient = 1f;
        public GameObject ghostPrefab;
        public TeamFilter teamFilter => GetComponent<TeamFilter>();
        internal GameObject ghost;
        readonly HashSet<Collider> touched = new HashSet<Collider>();

        void OnDestroy()
        {
            if (ghost) Destroy(ghost);
        }

        // Sweeps from one position to the next; every newly met collider (not the owner's) is reported to the impact behaviours.
        internal bool Sweep(Vector3 from, Vector3 to)
        {
            Vector3 way = to - from;
            float length = way.magnitude;
            if (length < 1e-6f) return false;
            var sphere = GetComponent<SphereCollider>();
            float radius = sphere ? sphere.radius * Mathf.Abs(transform.lossyScale.x) : 0.25f;
            bool world = false;
            foreach (var hit in Physics.SphereCastAll(from, radius, way / length, length, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                if (!this || !gameObject.activeInHierarchy) return true;
                var c = hit.collider;
                if (!c || touched.Contains(c) || c.transform.IsChildOf(transform)) continue;
                var box = c.GetComponent<HurtBox>();
                if (box && (!box.Usable || (owner && box.healthComponent && box.healthComponent.gameObject == owner))) continue;
                if (!box && owner && c.transform.IsChildOf(owner.transform)) continue;
                touched.Add(c);
                Vector3 point = hit.distance > 0f ? hit.point : c.ClosestPoint(from);
                var info = new ProjectileImpactInfo { collider = c, estimatedPointOfImpact = point };
                StandIn.Events.Log("projectile", $"{name} hit {c.name} at {point}");
                foreach (var b in GetComponents<IProjectileImpactBehavior>())
                    if (this && (!(b is Behaviour be) || be.enabled)) b.OnProjectileImpact(info);
                if (!box) { world = true; break; }
            }
            return world;
        }
    }

    public partial class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public partial class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }

    public partial class ProjectileGhostController : MonoBehaviour
    {
        public bool inheritScaleFromProjectile;
        internal Transform authorityTransform;

        void Update()
        {
            if (!authorityTransform) { Destroy(gameObject); return; }
            transform.SetPositionAndRotation(authorityTransform.position, authorityTransform.rotation);
            if (inheritScaleFromProjectile) transform.localScale = authorityTransform.localScale;
        }
    }

    public partial class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 20f;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        float age;
        bool stopped;
        Vector3 velocity;
        bool launched, gravity;

        /// <summary>
        /// The game's ProjectileSimple drives its Rigidbody's velocity. This stub makes the
        /// Rigidbody kinematic on the first tick, keeps its own velocity and moves the transform by
        /// hand. Hits therefore come only from ProjectileController.Sweep and never from physics
        /// collision callbacks.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            age += dt;
            if (age >= lifetime) { Destroy(gameObject); return; }
            if (stopped) return;
            var rb = GetComponent<Rigidbody>();
            if (!launched)
            {
                launched = true;
                velocity = transform.forward * desiredForwardSpeed;
                if (rb) { gravity = rb.useGravity && !rb.isKinematic; rb.isKinematic = true; rb.velocity = Vector3.zero; }
            }
            else if (updateAfterFiring) velocity = transform.forward * desiredForwardSpeed;
            if (gravity) velocity += Physics.gravity * dt;
            Vector3 from = transform.position, to = from + velocity * dt;
            transform.position = to;
            var controller = GetComponent<ProjectileController>();
            if (controller && controller.Sweep(from, to)) stopped = true;
        }
    }

    public partial class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool destroyOnWorld = true;
        bool done;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (done) return;
            var controller = GetComponent<ProjectileController>();
            var dmg = GetComponent<ProjectileDamage>();
            var box = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            var hc = box ? box.healthComponent : null;
            if (hc)
            {
                var team = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None;
                if (!hc.alive || !FriendlyFireManager.ShouldDirectHitProceed(hc, team)) return;
                done = true;
                if (dmg)
                    AttackUtil.Deal(hc, new DamageInfo
                    {
                        attacker = controller ? controller.owner : null,
                        inflictor = gameObject,
                        damage = dmg.damage,
                        crit = dmg.crit,
                        position = impactInfo.estimatedPointOfImpact,
                        force = transform.forward * dmg.force,
                        procCoefficient = controller ? controller.procCoefficient : 1f,
                        damageType = dmg.damageType,
                        damageColorIndex = dmg.damageColorIndex,
                        inflictedHurtbox = box,
                    }, null, null);
                Destroy(gameObject);
            }
            else if (destroyOnWorld) { done = true; Destroy(gameObject); }
        }
    }

    public partial class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float blastRadius = 5f;
        public float blastDamageCoefficient = 1f;
        bool done;

        /// <summary>
        /// Explodes on the first impact of any kind, world or hurtbox, with falloff fixed at None.
        /// The game's ProjectileImpactExplosion also offers lifetime fuses, a chosen falloff model
        /// and child projectiles, and none of these exist in this stub.
        /// </summary>
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (done) return;
            done = true;
            var controller = GetComponent<ProjectileController>();
            var dmg = GetComponent<ProjectileDamage>();
            new BlastAttack
            {
                attacker = controller ? controller.owner : null,
                inflictor = gameObject,
                teamIndex = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None,
                position = impactInfo.estimatedPointOfImpact,
                radius = blastRadius,
                baseDamage = (dmg ? dmg.damage : 0f) * blastDamageCoefficient,
                baseForce = dmg ? dmg.force : 0f,
                crit = dmg && dmg.crit,
                damageType = dmg ? dmg.damageType : default,
                damageColorIndex = dmg ? dmg.damageColorIndex : DamageColorIndex.Default,
                procCoefficient = controller ? controller.procCoefficient : 1f,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                falloffModel = BlastAttack.FalloffModel.None,
            }.Fire();
            Destroy(gameObject);
        }
    }

    public partial class ProjectileStickOnImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        bool stuck;
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (stuck || !impactInfo.collider) return;
            stuck = true;
            var simple = GetComponent<ProjectileSimple>();
            if (simple) simple.enabled = false;
            transform.position = impactInfo.estimatedPointOfImpact;
            transform.SetParent(impactInfo.collider.transform, true);
        }
    }

    public partial class ProjectileDotZone : MonoBehaviour { }

    public partial class ProjectileManager : MonoBehaviour
    {
        static ProjectileManager _instance;
        /// <summary>
        /// The game's ProjectileManager sets its instance from the component it places in the
        /// scene. This stub instead creates a new GameObject with the component the first time
        /// instance is read while none exists.
        /// </summary>
        public static ProjectileManager instance
        {
            get
            {
                if (!_instance) _instance = new GameObject("ProjectileManager").AddComponent<ProjectileManager>();
                return _instance;
            }
        }

        /// <summary>
        /// No networking takes place. The game routes this call through the server and spawns the
        /// projectile over the network, while this stub only instantiates the prefab locally. It
        /// then writes owner, team, damage, target and speed override straight onto the clone's
        /// components, adding ProjectileController and TeamFilter when they are absent.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            var info = fireProjectileInfo;
            if (!info.projectilePrefab) return;
            var go = Instantiate(info.projectilePrefab, info.position, info.rotation);
            var controller = go.GetComponent<ProjectileController>();
            if (!controller) controller = go.AddComponent<ProjectileController>();
            controller.owner = info.owner;
            var filter = go.GetComponent<TeamFilter>();
            if (!filter) filter = go.AddComponent<TeamFilter>();
            filter.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            var dmg = go.GetComponent<ProjectileDamage>();
            if (dmg)
            {
                dmg.damage = info.damage;
                dmg.crit = info.crit;
                dmg.force = info.force;
            }
            var targeting = go.GetComponent<ProjectileTargetComponent>();
            if (targeting) targeting.target = info.target ? info.target.transform : null;
            var simple = go.GetComponent<ProjectileSimple>();
            if (simple && info.useSpeedOverride) simple.desiredForwardSpeed = info.speedOverride;
            if (controller.ghostPrefab)
            {
                var ghost = Instantiate(controller.ghostPrefab, info.position, info.rotation);
                var gc = ghost.GetComponent<ProjectileGhostController>();
                if (!gc) gc = ghost.AddComponent<ProjectileGhostController>();
                gc.authorityTransform = go.transform;
                controller.ghost = ghost;
            }
            StandIn.Events.Log("projectile", $"{go.name} fired by {(info.owner ? info.owner.name : "world")} at {info.position}, damage {info.damage:0.##}{(info.crit ? " crit" : "")}");
        }
    }
}
