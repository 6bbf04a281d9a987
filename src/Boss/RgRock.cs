using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using SasukeRinneganMod.Modules;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    // The cover rocks of the fight and the island. Each is a networked object the server
    // spawns: the shared rock look over a solid collider, gone when its time runs out or when
    // it is ended, with Chibaku Tensei's crush effect.
    public class RgRock : MonoBehaviour
    {
        public const float coverAcross = 7f;
        public const float isleAcross = 8f;
        public static GameObject coverPrefab;
        public static GameObject islePrefab;
        private static readonly List<RgRock> rocks = new();
        /// <summary>
        /// Destroyed rocks are pruned on every read.
        /// </summary>
        public static IReadOnlyList<RgRock> All { get { rocks.RemoveAll(each => !each); return rocks; } }

        public bool isle;
        public float across = coverAcross;
        private float bornAt;
        private float life;

        public static void CreatePrefabs()
        {
            coverPrefab = Make("SasukeRinneganBossRock", coverAcross, false);
            islePrefab = Make("SasukeRinneganBossIsle", isleAcross, true);
        }

        private static GameObject Make(string name, float across, bool isle)
        {
            var empty = new GameObject(name);
            empty.AddComponent<NetworkIdentity>();
            var rock = empty.AddComponent<RgRock>();
            rock.across = across;
            rock.isle = isle;
            // Registered with the network. across and isle are set on the prefab, so every
            // client's copy builds the same look and solid.
            var prefab = PrefabAPI.InstantiateClone(empty, name, true);
            Object.Destroy(empty);
            return prefab;
        }

        // Puts a rock on the ground, ending the oldest of its kind beyond the given count, and
        // moves anyone under it out of the way.
        public static RgRock Spawn(bool isle, Vector3 ground, float seconds, int most)
        {
            var prefab = isle ? islePrefab : coverPrefab;
            if (!NetworkServer.active || !prefab) return null;

            var these = rocks.FindAll(each => each && each.isle == isle);
            // The list is in spawn order, so the oldest go first, e.g. most 3 with 3 alive ends
            // one, leaving 3 with the new rock. most 0 or less ends all the others and still
            // spawns one.
            while (these.Count >= most && these.Count > 0) { these[0].End(); these.RemoveAt(0); }

            var across = isle ? isleAcross : coverAcross;
            // raised by a share of its size so it sits on the ground
            var center = ground + Vector3.up * across * (isle ? 0.12f : 0.30f);
            var rock = Object.Instantiate(prefab, center, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
            var component = rock.GetComponent<RgRock>();
            // Set before the spawn and read only on the server. Zero or less means it never
            // expires.
            component.life = seconds;
            NetworkServer.Spawn(rock);

            // Cover rocks clear 4.5 m, the island 5 m; bodies land half a metre beyond that.
            ShoveOut(ground, across * 0.5f + 1f);
            return component;
        }

        // Every living body that is not a boss, within the radius and on this floor, is moved
        // out past the rock's edge.
        private static void ShoveOut(Vector3 ground, float radius)
        {
            foreach (var body in RoR2.CharacterBody.readOnlyInstancesList.ToArray())
            {
                // Bosses are never moved.
                if (!body || !body.healthComponent || !body.healthComponent.alive || body.isBoss) continue;
                if (!body.characterMotor) continue;
                var from = RgStrike.Flat(body.footPosition - ground);
                if (from.sqrMagnitude > radius * radius) continue;
                if (Mathf.Abs(body.footPosition.y - ground.y) > radius * 1.5f) continue; // not on this floor
                // A body within 0.2 m of the centre is sent off in a random direction.
                var along = from.sqrMagnitude > 0.04f ? from.normalized : Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Vector3.forward;
                var to = RgStrike.Ground(ground + along * (radius + 0.5f), 4f, 12f);
                RoR2.TeleportHelper.TeleportBody(body, to);
            }
        }

        public static void ClearAll(RgRock keep = null)
        {
            foreach (var rock in rocks.ToArray()) if (rock && rock != keep) rock.End();
            rocks.RemoveAll(rock => rock != keep);
        }

        // Shatter where it stands and go.
        public void End()
        {
            if (!NetworkServer.active || !this) return;
            if (SasukeAssets.chibakuCrushEffect)
                EffectManager.SpawnEffect(SasukeAssets.chibakuCrushEffect, new EffectData { origin = transform.position, scale = across * 0.5f }, true);
            NetworkServer.Destroy(gameObject);
        }

        private void Awake()
        {
            rocks.Add(this);
            // Compared with Time.fixedTime in FixedUpdate, on the server only.
            bornAt = Time.fixedTime;
        }

        // The look is the shared rock; the solid is a convex sphere, flatter for the island.
        private void Start()
        {
            // Start runs on every peer, so each builds its own look and solid locally; neither is
            // networked.
            RgVfx.Rock(transform, across);
            var primitive = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Only the mesh is borrowed. Unity's sphere is 1 m across, so the scale below is the
            // solid's size in metres.
            var sphere = primitive.GetComponent<MeshFilter>().sharedMesh;
            Object.Destroy(primitive);
            var solid = new GameObject("Solid");
            solid.transform.SetParent(transform, false);
            solid.layer = LayerIndex.world.intVal; // everything solid in this fight stands on the world layer
            // E.g. a cover solid is 6.44 × 5.80 × 6.44 m and the island 7.36 × 4.05 × 7.36 m, each
            // 8% under the rock's width.
            solid.transform.localScale = new Vector3(across, across * (isle ? 0.55f : 0.9f), across) * 0.92f;
            var collider = solid.AddComponent<MeshCollider>();
            collider.sharedMesh = sphere;
            collider.convex = true;
        }

        // A rock leaves when its time runs out.
        private void FixedUpdate()
        {
            if (!NetworkServer.active || life <= 0f) return;
            // Zeroed so End isn't called again while the network destroy is pending.
            if (Time.fixedTime - bornAt >= life) { life = 0f; End(); }
        }

        private void OnDestroy() => rocks.Remove(this);
    }
}
