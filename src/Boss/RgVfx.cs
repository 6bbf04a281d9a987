/*
 * Builds every warning and flight that the rival's fight shows, entirely in code. Init loads the
 * chakra shader from the bundle, registers two empty effect prefabs and prepares a stripped copy
 * of the Grandparent's boulder. Server code calls Warn or Fly, which pack their arguments into
 * EffectData fields. On each client the Telegraph or Flight component reads those fields back in
 * Start and builds its meshes, materials and rock from the static helpers. Each effect instance
 * owns the materials and meshes it makes and destroys them with itself.
 */
using System.Linq;
using R2API;
using RoR2;
using RoR2.Networking;
using SasukeRinneganMod.Modules;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    // Rival-phase boss VFX, all made in code: ground warnings and flights, drawn with the
    // bundle's chakra shader.
    public static class RgVfx
    {
        public static readonly Color violet = new(0.62f, 0.4f, 1f);
        public static readonly Color black = new(0.35f, 0.25f, 0.55f);
        public static readonly Color red = new(1f, 0.1f, 0.12f);
        public static readonly Color storm = new(0.55f, 0.7f, 1f);

        /// <summary>
        /// These stay null until Init has run, and Warn and Fly do nothing while they are null.
        /// </summary>
        public static GameObject telegraph;
        public static GameObject flight;
        internal static Shader chakraShader;
        /// <summary>
        /// The boulder's largest size at its own scale; Rock divides by it, and it starts at 1 so
        /// that division can never be by zero.
        /// </summary>
        private static float boulderAcross = 1f;
        private static GameObject boulder;

        /// <summary>
        /// Must run once before any warning, flight or rock is asked for, because every later step
        /// reads the shader, the prefabs and the boulder set here.
        /// </summary>
        public static void Init(AssetBundle bundle)
        {
            var material = bundle.LoadAsset<Material>("matSasukeRinneganPerfect");
            chakraShader = material ? material.shader : null;
            if (!chakraShader) Log.Error("the Rinnegan rival: no chakra shader in the bundle (matSasukeRinneganPerfect): his warnings won't show");

            // These lifetimes are the outer limit from DestroyOnTimer: a telegraph whose wind-up
            // plus flash runs past 12 seconds is cut off at 12.
            telegraph = Effect<Telegraph>("SasukeRinneganBossTelegraph", 12f);
            flight = Effect<Flight>("SasukeRinneganBossFlight", 6f);
            MakeBoulder();
        }

        // His rocks are the Grandparent's boulder: same mesh and look, with every component but
        // the transforms and the mesh parts stripped. Its size is measured once so copies can be
        // scaled to any width.
        private static void MakeBoulder()
        {
            var source = SasukeAssets.LoadVanillaAsset<GameObject>(
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Grandparent.GrandparentBoulderGhost_prefab);
            if (!source)
            {
                Log.Warning("the Rinnegan rival: no Grandparent boulder, his rocks are Chibaku Tensei's sphere");
                return;
            }
            boulder = PrefabAPI.InstantiateClone(source, "SasukeRinneganBossBoulder", false);
            // Removing a component can be refused while another still depends on it, so repeated
            // passes catch whatever an earlier pass left behind.
            for (var pass = 0; pass < 3; pass++)
                foreach (var component in boulder.GetComponentsInChildren<Component>(true))
                    if (component && component is not Transform && component is not MeshFilter && component is not MeshRenderer)
                        Object.DestroyImmediate(component, true);

            // Takes the largest axis of every mesh in world scale. For example, bounds of (2, 3,
            // 1) under a lossyScale of 1.5 give 4.5; if there is no mesh, or the result is tiny, 1
            // is used.
            var across = 0f;
            foreach (var filter in boulder.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!filter.sharedMesh) continue;
                var size = Vector3.Scale(filter.sharedMesh.bounds.size, filter.transform.lossyScale);
                across = Mathf.Max(across, Mathf.Max(size.x, Mathf.Max(size.y, size.z)));
            }
            boulderAcross = across > 0.01f ? across : 1f;
            Log.Info($"the Rinnegan rival: his rocks are the Grandparent's boulder ({boulderAcross:0.0} m across at its own size)");
        }

        // One empty effect per role: it only carries data, and its component builds what is seen.
        private static GameObject Effect<T>(string name, float lifetime) where T : MonoBehaviour
        {
            // The prefab is cloned from a throwaway object, which is then destroyed, so only the
            // registered clone remains.
            var empty = new GameObject(name);
            var prefab = PrefabAPI.InstantiateClone(empty, name, false);
            Object.Destroy(empty);
            prefab.AddComponent<DestroyOnTimer>().duration = lifetime;
            prefab.AddComponent<NetworkIdentity>();
            var attributes = prefab.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            // Each spawn gets a fresh instance, so Start runs again and reads that spawn's own
            // data.
            attributes.DoNotPool = true;
            var component = prefab.AddComponent<EffectComponent>();
            // Scale, parenting and placement are all left to the role component, which sets the
            // position itself from the data.
            component.applyScale = false;
            component.parentToReferencedTransform = false;
            component.positionAtReferencedTransform = false;
            prefab.AddComponent<T>();
            // Registering the effect def lets EffectManager find this prefab when Warn or Fly
            // spawns it.
            Content.CreateAndAddEffectDef(prefab);
            return prefab;
        }

        /// <summary>
        /// Server-only. The field layout is the table above Telegraph. The facing is flattened
        /// first, so a straight-down facing becomes zero and the shape keeps the identity rotation.
        /// </summary>
        public static void Warn(Shape shape, Vector3 at, Vector3 facing, float size, float time, Color color,
                                float width = 0f, GameObject follow = null, float lockBefore = 0f)
        {
            if (!telegraph || !NetworkServer.active) return;
            facing.y = 0f;
            EffectManager.SpawnEffect(telegraph, new EffectData
            {
                origin = at,
                rotation = facing.sqrMagnitude > 0.001f ? Quaternion.LookRotation(facing.normalized) : Quaternion.identity,
                scale = size,
                genericFloat = time,
                genericUInt = (uint)shape,
                start = new Vector3(width, lockBefore, 0f),
                color = color,
                rootObject = follow,
            }, true);
        }

        /// <summary>
        /// The arc height goes out in the red byte as twice the height, rounded and clamped to 0 to
        /// 255. For example, 7.3 becomes 15 and is read back as 7.5, and anything above 127.5 is
        /// capped.
        /// </summary>
        public static void Fly(Look look, Vector3 from, Vector3 to, float time, float size, float height)
        {
            if (!flight || !NetworkServer.active) return;
            EffectManager.SpawnEffect(flight, new EffectData
            {
                start = from,
                origin = to,
                genericFloat = time,
                genericUInt = (uint)look,
                scale = size,
                color = new Color32((byte)Mathf.Clamp(Mathf.RoundToInt(height * 2f), 0, 255), 0, 0, 255),
            }, true);
        }

        /// <summary>
        /// Both enums travel as genericUInt; any Shape value outside this list is drawn as a
        /// circle.
        /// </summary>
        public enum Shape : uint { Circle, Ring, Strip, Sector }
        public enum Look : uint { Rock, Arrow }

        // ---- the chakra: one shader, one material per creation ----

        internal static Material Chakra(Color color, float alpha, bool glow, float noise = 0.25f, float noiseScale = 0.3f)
        {
            if (!chakraShader) return null;
            var material = new Material(chakraShader);
            material.SetColor("_Color", color);
            material.SetColor("_RimColor", color);
            material.SetFloat("_RimPower", 2f);
            material.SetFloat("_CoreAlpha", alpha);
            material.SetFloat("_RimAlpha", alpha);
            material.SetFloat("_NoiseScale", noiseScale);
            material.SetFloat("_NoiseAmount", noise);
            material.SetFloat("_NoiseSharp", 1.2f);
            material.SetVector("_Flow", new Vector4(0.2f, 0f, 0.6f, 0f));
            material.SetFloat("_VertexColor", 1f);
            // Additive for the light, alpha blending for the rest.
            material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetFloat("_DstBlend", (float)(glow ? UnityEngine.Rendering.BlendMode.One : UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha));
            material.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Back);
            material.SetFloat("_ZWrite", 0f);
            material.renderQueue = 3000;
            return material;
        }

        /// <summary>
        /// A renderer with no shadows, placed at the parent's origin; the caller owns both the mesh
        /// and the material.
        /// </summary>
        internal static GameObject MeshObject(string name, Transform parent, Mesh mesh, Material material)
        {
            var gameObject = new GameObject(name);
            if (parent) gameObject.transform.SetParent(parent, false);
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return gameObject;
        }

        // One rock, wherever any of his rocks comes from: the Grandparent's boulder scaled to the
        // width asked for, or without it Chibaku Tensei's own rock on its own.
        internal static GameObject Rock(Transform parent, float across)
        {
            // Scaled so its largest axis equals across. For example, a boulder measured at 4 m and
            // an across of 7 is multiplied by 1.75.
            if (boulder)
            {
                var clone = Object.Instantiate(boulder, parent);
                clone.transform.localPosition = Vector3.zero;
                clone.transform.localRotation = UnityEngine.Random.rotation; // anything but a round disc at a glance
                clone.transform.localScale = boulder.transform.localScale * (across / boulderAcross);
                return clone;
            }
            // Returns null when neither the boulder nor the Chibaku prefab exists, so callers must
            // expect nothing.
            if (!SasukeAssets.chibakuPrefab) return null;
            var rock = Object.Instantiate(SasukeAssets.chibakuPrefab, parent);
            rock.transform.localPosition = Vector3.zero;
            rock.transform.localRotation = UnityEngine.Random.rotation; // anything but the planet this rock usually is
            // Without a child named Rock, the whole Chibaku prefab is kept as it is, only turned.
            var piece = rock.transform.Find("Rock");
            if (piece)
            {
                // One rock on its own: Chibaku Tensei's rings-around-a-rock assembly stays behind.
                piece.localScale = Vector3.one * across;
                foreach (var child in rock.transform.Cast<Transform>().ToArray()) if (child != piece) Object.Destroy(child.gameObject);
                foreach (var particles in rock.GetComponents<ParticleSystem>()) Object.Destroy(particles);
            }
            return rock;
        }

        // ---- the meshes ----

        // A flat shape: a centre point, an inner ring a rim's width inside the outline, and the
        // outline itself; the fill colour inside, the edge colour on the outline.
        internal static Mesh Flat(System.Collections.Generic.List<Vector2> outline, Vector2 inside, float rim, Color fill, Color edge)
        {
            var count = outline.Count;
            var vertices = new Vector3[1 + count * 2];
            var colors = new Color[vertices.Length];
            var uv = new Vector2[vertices.Length];
            vertices[0] = new Vector3(inside.x, 0f, inside.y);
            colors[0] = fill;
            for (var i = 0; i < count; i++)
            {
                var out_ = outline[i];
                var toInside = inside - out_;
                var len = toInside.magnitude;
                // Each outline point is pulled rim units toward the inside point. For example, (5,
                // 0) with a rim of 0.6 toward (0, 0) gives (4.4, 0). A point closer than rim
                // collapses onto the inside point.
                var inner = len > rim ? out_ + toInside / len * rim : inside;
                vertices[1 + i] = new Vector3(inner.x, 0f, inner.y);
                colors[1 + i] = fill;
                vertices[1 + count + i] = new Vector3(out_.x, 0f, out_.y);
                colors[1 + count + i] = edge;
            }
            // The UVs are the flat positions themselves, so the shader's noise keeps the same size
            // whatever the shape's size.
            for (var i = 0; i < vertices.Length; i++) uv[i] = new Vector2(vertices[i].x, vertices[i].z);

            var triangles = new System.Collections.Generic.List<int>();
            for (var i = 0; i < count; i++)
            {
                // The last edge wraps back to the first point, so outlines are given open and are
                // closed here.
                var j = (i + 1) % count;
                triangles.Add(0); triangles.Add(1 + j); triangles.Add(1 + i);
                triangles.Add(1 + i); triangles.Add(1 + j); triangles.Add(1 + count + j);
                triangles.Add(1 + i); triangles.Add(1 + count + j); triangles.Add(1 + count + i);
            }
            var mesh = new Mesh { vertices = vertices, colors = colors, uv = uv, triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Two vertices per segment, inner then outer; with from at 0 the inner vertices meet at
        /// the centre and the band becomes a filled disc.
        /// </summary>
        internal static Mesh Annulus(float from, float to, int segments, Color inner, Color outer)
        {
            var vertices = new Vector3[segments * 2];
            var colors = new Color[vertices.Length];
            var uv = new Vector2[vertices.Length];
            var triangles = new int[segments * 6];
            for (var i = 0; i < segments; i++)
            {
                var angle = i * Mathf.PI * 2f / segments;
                var direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                vertices[i * 2] = direction * from;
                vertices[i * 2 + 1] = direction * to;
                colors[i * 2] = inner;
                colors[i * 2 + 1] = outer;
                uv[i * 2] = new Vector2(vertices[i * 2].x, vertices[i * 2].z);
                uv[i * 2 + 1] = new Vector2(vertices[i * 2 + 1].x, vertices[i * 2 + 1].z);
                var next = (i + 1) % segments;
                triangles[i * 6] = i * 2; triangles[i * 6 + 1] = next * 2; triangles[i * 6 + 2] = i * 2 + 1;
                triangles[i * 6 + 3] = i * 2 + 1; triangles[i * 6 + 4] = next * 2; triangles[i * 6 + 5] = next * 2 + 1;
            }
            var mesh = new Mesh { vertices = vertices, colors = colors, uv = uv, triangles = triangles };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Lists segments points and does not repeat the first one; Flat closes the loop.
        /// </summary>
        internal static System.Collections.Generic.List<Vector2> CircleOutline(float radius, int segments)
        {
            var list = new System.Collections.Generic.List<Vector2>(segments);
            for (var i = 0; i < segments; i++)
            {
                var angle = i * Mathf.PI * 2f / segments;
                list.Add(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius);
            }
            return list;
        }

        // A fan listed around its edge: its tip first, then its arc from -half to +half around
        // the facing.
        internal static System.Collections.Generic.List<Vector2> SectorOutline(float radius, float halfAngle, int segments)
        {
            var list = new System.Collections.Generic.List<Vector2> { Vector2.zero };
            for (var i = 0; i <= segments; i++)
            {
                var angle = (-halfAngle + halfAngle * 2f * i / segments) * Mathf.Deg2Rad;
                list.Add(new Vector2(-Mathf.Sin(angle), Mathf.Cos(angle)) * radius);
            }
            return list;
        }

        /// <summary>
        /// Starts at the origin and runs length forward, centred across its width, so a strip's
        /// origin is its back edge.
        /// </summary>
        internal static System.Collections.Generic.List<Vector2> StripOutline(float length, float width)
        {
            var half = width * 0.5f;
            return new System.Collections.Generic.List<Vector2>
            {
                new(-half, 0f), new(half, 0f), new(half, length), new(-half, length),
            };
        }

        // ---- the telegraph: an empty object with a shader that warns, grows and breaks ----

        // its data:
        //   origin: the ground point; the object sits on it, lifted a little
        //   rotation: what the shape faces
        //   scale: the shape's size (a circle's or a fan's radius, a strip's length, the ring's
        //          outer edge)
        //   genericFloat: seconds from the first sign to the break
        //   genericUInt: the shape (Shape)
        //   start.x: the ring's thickness, a strip's width, a fan's half-angle
        //   start.y: how long before the break it stops following
        //   rootObject: the body it follows, if any
        //   color: the sign's colour
        public class Telegraph : MonoBehaviour
        {
            /// <summary>
            /// flash is used three ways: as the outline's noise amount, as the shimmer's amplitude
            /// and as the seconds of the final flash.
            /// </summary>
            private const float lift = 0.12f;
            private const float flash = 0.25f;
            private Shape shape;
            private float time;
            private float size;
            private float width;
            private float lockBefore;
            private float age;
            private Transform outline;
            private Transform fill;
            private Material outlineMaterial;
            private Material fillMaterial;
            private Mesh outlineMesh;
            private Mesh fillMesh;
            private CharacterBody follow;

            private void Start()
            {
                var data = GetComponent<EffectComponent>().effectData;
                // Without data or a shader it removes itself at once and shows nothing.
                if (data == null || !RgVfx.chakraShader) { Destroy(gameObject); return; }
                shape = (Shape)data.genericUInt;
                // The floor of 0.05 keeps age / time from dividing by zero.
                time = Mathf.Max(0.05f, data.genericFloat);
                size = data.scale;
                width = data.start.x;
                lockBefore = data.start.y;
                var color = (Color)data.color;
                follow = data.rootObject ? data.rootObject.GetComponent<CharacterBody>() : null;
                // The origin is placed through RgStrike.Ground and then lifted so the meshes don't
                // clip into the floor.
                transform.position = RgStrike.Ground(data.origin, 3f, 25f) + Vector3.up * lift;
                transform.rotation = data.rotation;

                var glow = color * 1.1f;
                outlineMaterial = RgVfx.Chakra(glow, 1f, false, flash, 0.3f);
                fillMaterial = RgVfx.Chakra(glow, 1f, false, 0.1f, 0.3f);
                var faint = new Color(1, 1, 1, 0.1f);
                var edge = new Color(1, 1, 1, 0.95f);
                var faintInside = new Color(1, 1, 1, 0.2f);
                var inside = new Color(1, 1, 1, 0.45f);

                switch (shape)
                {
                    case Shape.Ring:
                        // The outline is a band from size − width to size, and the fill is the
                        // disc inside it. For example, size 10 with width 2 gives an outline from
                        // 8 to 10 and a fill from 0 to 8.
                        outlineMesh = Annulus(Mathf.Max(0f, size - width), size, 96, edge, edge);
                        fillMesh = Annulus(0f, size - width, 96, new Color(1, 1, 1, 0.05f), faintInside);
                        break;
                    case Shape.Strip:
                        outlineMesh = Flat(StripOutline(size, width), new Vector2(0f, size * 0.5f), 0.45f, faint, edge);
                        fillMesh = Flat(StripOutline(size, width), new Vector2(0f, size * 0.5f), 0.3f, faintInside, inside);
                        break;
                    case Shape.Sector:
                        // width is the fan's half-angle in degrees here, and the inside point sits
                        // at 0.4 of the radius along the facing.
                        outlineMesh = Flat(SectorOutline(size, width, 48), new Vector2(0f, size * 0.4f), 0.6f, faint, edge);
                        fillMesh = Flat(SectorOutline(size, width, 48), new Vector2(0f, size * 0.4f), 0.4f, faintInside, inside);
                        break;
                    default:
                        // The rim is 12% of the radius, capped at 0.6. For example, a radius of 3
                        // gives 0.36, and a radius of 10 gives 0.6.
                        outlineMesh = Flat(CircleOutline(size, 72), Vector2.zero, Mathf.Min(0.6f, size * lift), faint, edge);
                        fillMesh = Flat(CircleOutline(size, 72), Vector2.zero, Mathf.Min(0.4f, size * 0.08f), faintInside, inside);
                        break;
                }
                var outlineObject = MeshObject("Outline", transform, outlineMesh, outlineMaterial);
                var fillObject = MeshObject("Fill", transform, fillMesh, fillMaterial);
                outline = outlineObject.transform;
                fill = fillObject.transform;
                fill.localPosition = Vector3.up * 0.02f; // the fill drawn just above the outline

                // Collapses the fill before the first frame so it never shows full size.
                Grow(0f);
            }

            // The outline shows from the first sign; the inside fills in over the wind-up.
            private void Grow(float share)
            {
                // A strip grows only along its length, out from its back edge; other shapes grow
                // from their centre. The 0.001 floor avoids a zero scale.
                if (!fill) return;
                share = Mathf.Clamp01(share);
                fill.localScale = shape == Shape.Strip
                    ? new Vector3(1f, 1f, Mathf.Max(0.001f, share))
                    : new Vector3(Mathf.Max(0.001f, share), 1f, Mathf.Max(0.001f, share));
            }

            private void Update()
            {
                // Start may already have destroyed the object without building anything; the
                // destroy takes effect later, so Update can still run once.
                if (!outline) return;
                age += Time.deltaTime;
                // It rides under its target until lockBefore seconds before the break, then stays
                // where it is, so the strike lands where the target stood.
                if (follow && age < time - lockBefore) transform.position = RgStrike.Ground(follow.footPosition, 2f, 40f) + Vector3.up * lift;
                Grow(age / time);
                // The shimmer's frequency rises from 8 to 30 over the wind-up, and its factor
                // swings between 0.75 and 1.25 before clamping.
                var shimmer = 1f + flash * Mathf.Sin(age * Mathf.Lerp(8f, 30f, age / time));
                // After the break the factor falls from 2 to 0 over flash seconds. For example,
                // 0.125 s past the break gives (1 − 0.5) × 2 = 1.
                var flashing = age < time ? shimmer : Mathf.Max(0f, 1f - (age - time) / flash) * 2f;
                outlineMaterial.SetFloat("_Intensity", Mathf.Clamp01(0.85f * flashing));
                fillMaterial.SetFloat("_Intensity", Mathf.Clamp01(age < time ? 0.9f : flashing));
                // The whole effect lasts the wind-up plus the flash.
                if (age >= time + flash) Destroy(gameObject);
            }

            private void OnDestroy()
            {
                // Materials made with new Material and meshes made here aren't freed with the object.
                if (outlineMaterial) Destroy(outlineMaterial);
                if (fillMaterial) Destroy(fillMaterial);
                if (outlineMesh) Destroy(outlineMesh);
                if (fillMesh) Destroy(fillMesh);
            }
        }

        // ---- the flight: a rock or an arrow between two points ----

        // its data (visual only):
        //   start: where it goes from; origin: where it lands
        //   genericFloat: seconds; genericUInt: 0 = rock, 1 = arrow (Look)
        //   scale: its size (a rock's across, or the arrow's scale)
        //   color.r: twice the arc's height above the straight line
        public class Flight : MonoBehaviour
        {
            private Vector3 from;
            private Vector3 to;
            private float time;
            private float height;
            private float age;
            private GameObject thing;
            private Vector3 spin;

            private void Start()
            {
                var data = GetComponent<EffectComponent>().effectData;
                if (data == null) { Destroy(gameObject); return; }
                from = data.start;
                to = data.origin;
                time = Mathf.Max(0.05f, data.genericFloat);
                // Undoes Fly's encoding: red byte 20 gives an arc height of 10.
                height = data.color.r / 2f;
                // An arrow is used only if asked for and loaded; otherwise a rock flies.
                if (data.genericUInt == (uint)Look.Arrow && SasukeAssets.indraArrowPrefab)
                {
                    // The arrow is aimed once along the straight line; Update moves it without
                    // turning it.
                    thing = Instantiate(SasukeAssets.indraArrowPrefab, from, RoR2.Util.QuaternionSafeLookRotation(to - from));
                    thing.transform.localScale *= Mathf.Max(0.2f, data.scale);
                }
                else
                {
                    thing = new GameObject("SasukeRinneganBossRock");
                    // Rock can return nothing, and then only the empty holder and any trail
                    // travel.
                    Rock(thing.transform, Mathf.Max(0.5f, data.scale));
                    if (SasukeAssets.meteorTrailPrefab)
                    {
                        var trail = Instantiate(SasukeAssets.meteorTrailPrefab, thing.transform);
                        trail.transform.localPosition = Vector3.zero;
                        trail.transform.localScale = Vector3.one * (data.scale / 3f);
                    }
                    // Only rocks spin; an arrow keeps a zero spin, so Update never turns it.
                    spin = new Vector3(UnityEngine.Random.Range(40f, 90f), UnityEngine.Random.Range(20f, 60f), 0f);
                }
                thing.transform.position = from;
            }

            private void Update()
            {
                if (!thing) return;
                age += Time.deltaTime;
                var share = Mathf.Clamp01(age / time);
                // The lift is sin(share·π)·height and peaks at the midpoint. For example, height
                // 10 gives 10 at share 0.5 and about 7.07 at share 0.25.
                var position = Vector3.Lerp(from, to, share) + Vector3.up * Mathf.Sin(share * Mathf.PI) * height;
                thing.transform.position = position;
                if (spin != Vector3.zero) thing.transform.Rotate(spin * Time.deltaTime, Space.Self);
                if (share >= 1f)
                {
                    Destroy(thing);
                    Destroy(gameObject);
                }
            }

            /// <summary>
            /// The flying object isn't a child of the effect, so it is destroyed here in case the
            /// timer ends the effect before landing.
            /// </summary>
            private void OnDestroy() { if (thing) Destroy(thing); }
        }
    }
}
