// Stand-in host helper: vanilla combat templates (projectiles) the mod loads by Addressables key, registered in StandIn.Vanilla.builders.
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace StandIn
{
    public static class CombatVanilla
    {
        public const string ShivKey = "RoR2/Base/Bandit2/Bandit2ShivProjectile.prefab";

        public static void Register()
        {
            Vanilla.builders[ShivKey] = Shiv;
        }

        // A thrown knife: flies forward under gravity, damages the first enemy hurt box it meets, sticks in the world.
        static Object Shiv()
        {
            bool was = World.loading;
            World.loading = true;
            try
            {
                var go = new GameObject("Bandit2ShivProjectile");
                go.layer = Layers.Projectile;
                go.AddComponent<NetworkIdentity>();
                go.AddComponent<SphereCollider>().radius = 0.3f;
                go.AddComponent<Rigidbody>().useGravity = true;
                go.AddComponent<TeamFilter>();
                go.AddComponent<ProjectileController>().procCoefficient = 1f;
                go.AddComponent<ProjectileDamage>();
                var simple = go.AddComponent<ProjectileSimple>();
                simple.desiredForwardSpeed = 80f;
                simple.lifetime = 5f;
                go.AddComponent<ProjectileSingleTargetImpact>();
                go.AddComponent<ProjectileStickOnImpact>();
                return go;
            }
            finally { World.loading = was; }
        }
    }
}
