/*
 * Afterimage copies a body's current pose into a standalone object that fades out. Create bakes
 * each visible skinned part of the body's model into a new mesh and places it under a fresh root,
 * giving every part the ghost material. SpawnAt then shifts the whole copy so the model's origin
 * lands on the given point, while Spawn leaves it where the body stands. Each frame, Update raises
 * the age and pushes a falling intensity through one shared property block. Once its life is over,
 * the object destroys itself, and OnDestroy frees the baked meshes.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // A frozen copy of a body's current pose, drawn with the ghost material in a rim and a fill colour and fading out over its life.
    public class Afterimage : MonoBehaviour
    {
        /// <summary>
        /// Shader property IDs are looked up once and shared by every instance.
        /// </summary>
        static readonly int intensityId = Shader.PropertyToID("_Intensity");
        static readonly int rimId = Shader.PropertyToID("_RimColor");
        static readonly int fillId = Shader.PropertyToID("_FillColor");

        readonly List<MeshRenderer> renderers = new List<MeshRenderer>();
        /// <summary>
        /// These are baked meshes that this instance creates and owns; OnDestroy frees them.
        /// </summary>
        readonly List<Mesh> meshes = new List<Mesh>();

        MaterialPropertyBlock block;
        Color rim, fill;
        float lifetime, age;

        // `feet` moves the copy so that the model's origin lands there.
        public static void SpawnAt(GameObject bodyObject, Vector3 feet, Color rim, Color fill, float lifetime)
        {
            var model = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            var modelTransform = model ? model.modelTransform : null;
            var instance = Create(bodyObject, rim, fill, lifetime);
            // Create returns null when there is no model or no ghost material, and then nothing is
            // moved. For example, with the model at (10,0,5) and feet at (12,0,5), every part
            // shifts by (2,0,0).
            if (instance && modelTransform)
                instance.transform.position += feet - modelTransform.position;
        }

        public static void Spawn(GameObject bodyObject, Color rim, Color fill, float lifetime)
        {
            Create(bodyObject, rim, fill, lifetime);
        }

        static Afterimage Create(GameObject bodyObject, Color rim, Color fill, float lifetime)
        {
            var model = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            var modelTransform = model ? model.modelTransform : null;
            // Without a model or the ghost material, no object is made at all.
            if (!modelTransform || !SasukeAssets.ghostMaterial) return null;

            var instance = new GameObject("SasukeRinneganAfterimage").AddComponent<Afterimage>();
            instance.rim = rim;
            instance.fill = fill;
            instance.lifetime = lifetime;
            instance.block = new MaterialPropertyBlock();

            // Every visible mesh of the pose, except eyes and marks.
            foreach (var skinned in modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                var part = skinned.transform;
                if (!skinned.enabled || !part.gameObject.activeInHierarchy ||
                    part.name.Contains("Eye") || part.name.Contains("Mark"))
                    continue;

                var mesh = new Mesh();
                mesh.name = "SasukeRinneganAfterimage";
                // BakeMesh freezes the part's current deformed shape, so later animation does not
                // change the copy.
                skinned.BakeMesh(mesh);

                var copy = new GameObject(part.name);
                copy.transform.SetParent(instance.transform, false);
                // The root stays at the world origin with no rotation, so the child's world pose
                // matches the part's world pose.
                copy.transform.SetPositionAndRotation(part.position, part.rotation);
                copy.AddComponent<MeshFilter>().sharedMesh = mesh;

                var renderer = copy.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = SasukeAssets.ghostMaterial;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                instance.renderers.Add(renderer);
                instance.meshes.Add(mesh);
            }

            // Full intensity is set now, so the copy is tinted before its first Update.
            instance.Apply(1f);
            return instance;
        }

        /// <summary>
        /// A single block carries the per-copy colours, so the shared ghost material asset itself
        /// is never changed.
        /// </summary>
        void Apply(float intensity)
        {
            block.SetFloat(intensityId, intensity);
            block.SetColor(rimId, rim);
            block.SetColor(fillId, fill);
            foreach (var renderer in renderers)
                renderer.SetPropertyBlock(block);
        }

        void Update()
        {
            age += Time.deltaTime;
            var progress = age / lifetime;
            if (progress >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            // The fade eases out faster than a straight line; at progress 0.5 the intensity is
            // 0.5^1.5 ≈ 0.35.
            Apply(Mathf.Pow(1f - progress, 1.5f));
        }

        void OnDestroy()
        {
            // Meshes are not destroyed along with their GameObject, so each baked mesh is freed
            // here.
            foreach (var mesh in meshes)
                if (mesh) Destroy(mesh);
        }
    }
}
