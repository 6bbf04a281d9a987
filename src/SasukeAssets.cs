/*
 * Loads Sasuke's materials, effect prefabs and sounds from the asset bundle into static fields,
 * then adds runtime components to them. Init must run once, before anything reads these fields. It
 * stores the bundle that every loader uses and registers the network hit sounds. It loads the
 * materials before building the effects, because AddArcs uses arcMaterial and compares against the
 * violet and black arc materials. Effects get lightning arcs, flickering or fading lights, ghost
 * fades, lifetimes and scaling. CreateBodyVisuals registers the Amaterasu burn overlay, which
 * checks SasukeBuffs each time its condition is evaluated.
 */
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    // Effects and materials, loaded once from the asset bundle.
    public static class SasukeAssets
    {
        /// <summary>
        /// Long-lived prefabs. Each one is null if the bundle lacks it, after an error has been
        /// logged.
        /// </summary>
        public static GameObject bladeCurrentPrefab;
        public static GameObject chidoriPrefab;
        public static GameObject dashTrailPrefab;
        public static GameObject blackChidoriPrefab;
        public static GameObject entonChidoriPrefab;
        public static GameObject blackDashTrailPrefab;
        public static GameObject indraSusanooPrefab;
        public static GameObject indraArrowPrefab;
        public static GameObject amaterasuBurnPrefab;
        public static GameObject susanooRibsPrefab;
        public static GameObject susanooBowPrefab;
        public static GameObject rinneganFlarePrefab;
        public static GameObject chibakuPrefab;
        public static GameObject meteorTrailPrefab;
        public static GameObject perfectSusanooPrefab;

        /// <summary>
        /// One-shot effects built through LoadEffect or LoadScaledEffect; their lifetimes are fixed
        /// here.
        /// </summary>
        public static GameObject hitSparkEffect;
        public static GameObject chidoriBurstEffect;
        public static GameObject swapEffect;
        public static GameObject entonStakesEffect;
        public static GameObject susanooArmEffect;
        public static GameObject susanooSlamEffect;
        public static GameObject blackChidoriBurstEffect;
        public static GameObject entonBurstEffect;
        public static GameObject chibakuCrushEffect;
        public static GameObject susanooImpactEffect;
        public static GameObject susanooSweepEffect;
        public static GameObject chibakuPullEffect;
        public static GameObject arrowBurstEffect;

        /// <summary>
        /// Materials for trails and arcs. kirinMaterial is an alias of arcMaterial rather than a
        /// separate asset.
        /// </summary>
        public static Material bladeTrailMaterial;
        public static Material bladeTrailFireMaterial;
        public static Material bladeTrailDarkMaterial;
        public static Material arcMaterial;
        public static Material darkArcMaterial;
        public static Material blackArcMaterial;
        public static Material kirinMaterial;
        public static Material ghostMaterial;

        public static NetworkSoundEventDef kusanagiHitSound;
        public static NetworkSoundEventDef bladeLightningHitSound;
        public static NetworkSoundEventDef susanooHitSound;

        /// <summary>
        /// Set by Init. Every loader here dereferences it, so calling any of them before Init
        /// throws.
        /// </summary>
        internal static AssetBundle bundle;

        public static void Init(AssetBundle assetBundle)
        {
            bundle = assetBundle;

            kusanagiHitSound = Content.CreateAndAddNetworkSoundEventDef(SasukeSounds.kusanagiHit);
            bladeLightningHitSound = Content.CreateAndAddNetworkSoundEventDef(SasukeSounds.bladeLightningHit);
            susanooHitSound = Content.CreateAndAddNetworkSoundEventDef(SasukeSounds.susanooHit);

            // The order matters: CreateEffects passes these materials to AddArcs, and AddArcs
            // compares against them.
            LoadMaterials();
            CreateEffects();
            CreateBodyVisuals();
        }

        private static void LoadMaterials()
        {
            bladeTrailMaterial = LoadMaterial("matSasukeRinneganBladeTrail");
            arcMaterial = LoadMaterial("matSasukeRinneganArc");
            darkArcMaterial = LoadMaterial("matSasukeRinneganVioletArc");
            blackArcMaterial = LoadMaterial("matSasukeRinneganBlackArc");
            kirinMaterial = arcMaterial;
            ghostMaterial = LoadMaterial("matSasukeRinneganGhost");
        }

        private static void CreateEffects()
        {
            bladeCurrentPrefab = LoadPrefab("SasukeRinneganBladeCurrent");
            // The arguments are shape, arc count, minimum and maximum reach, width, lifetime and
            // material. A lifetime of -1 is used here for persistent prefabs.
            AddArcs(bladeCurrentPrefab, LightningArcs.Shape.Segment, 3, 0.2f, 0.5f, 0.025f, -1f, arcMaterial);
            LightFlicker.AddTo(bladeCurrentPrefab);

            chidoriPrefab = LoadPrefab("SasukeRinneganChidori");
            AddArcs(chidoriPrefab, LightningArcs.Shape.Sphere, 6, 0.25f, 0.6f, 0.03f, -1f, arcMaterial);
            LightFlicker.AddTo(chidoriPrefab);

            dashTrailPrefab = LoadPrefab("SasukeRinneganDashTrail");

            // Both charged variants get the same decoration and differ only in arc count and outer
            // reach. One loop builds both and stores each in its own field.
            string[] charges = { "SasukeRinneganBlackChidori", "SasukeRinneganEntonChidori" };
            foreach (string charge in charges)
            {
                GameObject prefab = LoadPrefab(charge);
                // The asset name picks the variant. Enton gets 9 black arcs reaching up to 0.85;
                // the black charge gets 7 reaching up to 0.7.
                bool enton = charge.Contains("Enton");

                // Black arcs around the surface plus a thinner light core.
                AddArcs(prefab, LightningArcs.Shape.Sphere, enton ? 9 : 7, 0.3f, enton ? 0.85f : 0.7f, 0.05f, -1f, blackArcMaterial);
                AddArcs(prefab, LightningArcs.Shape.Sphere, 3, 0.25f, 0.6f, 0.018f, -1f, arcMaterial);
                LightFlicker.AddTo(prefab);

                if (enton)
                {
                    entonChidoriPrefab = prefab;
                }
                else
                {
                    blackChidoriPrefab = prefab;
                }
            }
            blackDashTrailPrefab = LoadPrefab("SasukeRinneganBlackDashTrail");

            indraSusanooPrefab = LoadPrefab("SasukeRinneganIndraSusanoo");
            // The arcs hang off the Chest child. If the prefab or that child is missing, the arcs
            // are skipped.
            Transform indraChest = indraSusanooPrefab ? indraSusanooPrefab.transform.Find("Chest") : null;
            if (indraChest)
            {
                // Two layers go on the chest: nine wider arcs in the base material and five
                // thicker ones in the violet material.
                AddArcs(indraChest.gameObject, LightningArcs.Shape.Sphere, 9, 2.2f, 5.5f, 0.14f, -1f, arcMaterial);
                AddArcs(indraChest.gameObject, LightningArcs.Shape.Sphere, 5, 2f, 4.5f, 0.2f, -1f, darkArcMaterial);
            }
            LightFlicker.AddTo(indraSusanooPrefab);

            indraArrowPrefab = LoadPrefab("SasukeRinneganIndraArrow");
            if (indraArrowPrefab)
            {
                AddArcs(indraArrowPrefab, LightningArcs.Shape.Sphere, 6, 1.0f, 2.6f, 0.10f, -1f, arcMaterial);
            }

            susanooRibsPrefab = LoadPrefab("SasukeRinneganSusanooRibs");

            susanooBowPrefab = LoadPrefab("SasukeRinneganSusanooBow");
            GhostFade.AddTo(susanooBowPrefab, 0.8f, 0.3f);

            rinneganFlarePrefab = LoadPrefab("SasukeRinneganRinneganFlare");

            chibakuPrefab = LoadPrefab("SasukeRinneganChibaku");
            meteorTrailPrefab = LoadPrefab("SasukeRinneganMeteorTrail");
            perfectSusanooPrefab = LoadPrefab("SasukeRinneganPerfectSusanoo");

            Materials.LoadMaterial(bundle, "matSasukeRinneganRock");

            // The hit spark has a plain one-second lifetime and no scaling.
            hitSparkEffect = LoadEffect("SasukeRinneganHitSpark", 1f);

            // Scaled effects take their size from the effect data they are spawned with. This one
            // lives 1.2 s and plays the chidori blast sound.
            chidoriBurstEffect = LoadScaledEffect("SasukeRinneganChidoriBurst", 1.2f, SasukeSounds.chidoriBlast);
            if (chidoriBurstEffect)
            {
                // Burst arcs get a positive lifetime (0.3), so AddArcs uses the faster 0.04 s
                // interval for them.
                AddArcs(chidoriBurstEffect, LightningArcs.Shape.Sphere, 6, 0.5f, 1.1f, 0.05f, 0.3f, arcMaterial);
                LightFade.AddTo(chidoriBurstEffect, 0.35f);
            }

            blackChidoriBurstEffect = LoadScaledEffect("SasukeRinneganBlackChidoriBurst", 1.2f, SasukeSounds.chidoriBlast);
            if (blackChidoriBurstEffect)
            {
                AddArcs(blackChidoriBurstEffect, LightningArcs.Shape.Sphere, 6, 0.5f, 1.1f, 0.06f, 0.3f, blackArcMaterial);
                AddArcs(blackChidoriBurstEffect, LightningArcs.Shape.Sphere, 3, 0.5f, 1.0f, 0.025f, 0.3f, arcMaterial);
                LightFade.AddTo(blackChidoriBurstEffect, 0.35f);
            }

            // The Enton burst lives 1.6 s and fades its light over 0.5 s, compared with 1.2 s and
            // 0.35 s for the two chidori bursts.
            entonBurstEffect = LoadScaledEffect("SasukeRinneganEntonBurst", 1.6f, SasukeSounds.chidoriBlast);
            if (entonBurstEffect)
            {
                AddArcs(entonBurstEffect, LightningArcs.Shape.Sphere, 8, 0.5f, 1.05f, 0.07f, 0.35f, blackArcMaterial);
                AddArcs(entonBurstEffect, LightningArcs.Shape.Sphere, 3, 0.5f, 1.0f, 0.030f, 0.3f, arcMaterial);
                LightFade.AddTo(entonBurstEffect, 0.5f);
            }

            // The swap effect is unscaled and is loaded with parentToTransform set to false.
            swapEffect = LoadEffect("SasukeRinneganSwap", 0.8f, parentToTransform: false);
            if (swapEffect)
            {
                LightFade.AddTo(swapEffect, 0.3f);
            }

            // The stakes reuse the Susanoo hit sound.
            entonStakesEffect = LoadScaledEffect("SasukeRinneganEntonStakes", 1.6f, SasukeSounds.susanooHit);
            // The arm's ghost fade is given the same 0.75 that the arm uses as its lifetime.
            susanooArmEffect = LoadEffect("SasukeRinneganSusanooArm", 0.75f);
            GhostFade.AddTo(susanooArmEffect, 0.75f, 0.25f);

            susanooSlamEffect = LoadEffect("SasukeRinneganSusanooSlam", 0.8f);
            GhostFade.AddTo(susanooSlamEffect, 0.8f, 0.3f);
            susanooImpactEffect = LoadScaledEffect("SasukeRinneganSusanooImpact", 1.2f);
            if (susanooImpactEffect)
            {
                LightFade.AddTo(susanooImpactEffect, 0.4f);
            }
            susanooSweepEffect = LoadScaledEffect("SasukeRinneganSusanooSweep", 0.6f);
            chibakuPullEffect = LoadScaledEffect("SasukeRinneganChibakuPull", 1.6f);

            // The crush and the arrow burst are the longest-lived effects here, at 2.5 s each.
            chibakuCrushEffect = LoadScaledEffect("SasukeRinneganChibakuCrush", 2.5f);
            if (chibakuCrushEffect)
            {
                LightFade.AddTo(chibakuCrushEffect, 0.6f);
            }

            arrowBurstEffect = LoadScaledEffect("SasukeRinneganArrowBurst", 2.5f, SasukeSounds.arrowBurst);
            if (arrowBurstEffect)
            {
                // Ten violet arcs, which AddArcs tints white because darkArcMaterial carries its
                // own colour.
                AddArcs(arrowBurstEffect, LightningArcs.Shape.Sphere, 10, 0.5f, 1.05f, 0.08f, 0.6f, darkArcMaterial);
                LightFade.AddTo(arrowBurstEffect, 0.7f);
            }
        }

        private static void CreateBodyVisuals()
        {

            // The burn overlay is driven by the temporary visual effect system through the
            // condition below, not spawned directly.
            amaterasuBurnPrefab = LoadPrefab("SasukeRinneganAmaterasuBurn");
            if (amaterasuBurnPrefab)
            {
                TemporaryVisualEffect temporaryVisualEffect = amaterasuBurnPrefab.AddComponent<TemporaryVisualEffect>();
                temporaryVisualEffect.visualTransform = amaterasuBurnPrefab.transform;

                // The timer starts disabled and is listed as an exit component, so it only runs
                // once the effect ends and removes the visual 0.4 s later.
                DestroyOnTimer destroyOnTimer = amaterasuBurnPrefab.AddComponent<DestroyOnTimer>();
                destroyOnTimer.duration = 0.4f;
                destroyOnTimer.enabled = false;

                // An empty array rather than null, so there is nothing to enable on entry.
                temporaryVisualEffect.enterComponents = new MonoBehaviour[0];
                temporaryVisualEffect.exitComponents = new MonoBehaviour[] { destroyOnTimer };

                // Registers the overlay with the local condition, which decides for each body
                // whether the overlay should be present.
                R2API.TempVisualEffectAPI.AddTemporaryVisualEffect(amaterasuBurnPrefab, condition, true, "");
            }

            bool condition(CharacterBody body)
            {
                // The body and the buff definition are checked first, so the condition returns
                // false until SasukeBuffs.Init has created the buff.
                return body
                    && SasukeBuffs.amaterasuBuff
                    && body.HasBuff(SasukeBuffs.amaterasuBuff);
            }
        }

        /// <summary>
        /// Logs the asset and bundle names and returns null when the asset is missing; the caller
        /// decides how to handle the null.
        /// </summary>
        internal static GameObject LoadPrefab(string name)
        {
            GameObject prefab = bundle.LoadAsset<GameObject>(name);
            if (!prefab)
            {
                Log.ErrorAssetBundle(name, bundle.name);
            }
            return prefab;
        }

        internal static Material LoadMaterial(string name)
        {
            Material material = bundle.LoadAsset<Material>(name);
            if (!material)
            {
                Log.ErrorAssetBundle(name, bundle.name);
            }
            return material;
        }

        /// <summary>
        /// The loaded effect must carry DestroyOnTimer and VFXAttributes, because both are
        /// dereferenced without a check. Pooling is turned off for every effect loaded here.
        /// </summary>
        internal static GameObject LoadEffect(string name, float lifetime, bool parentToTransform = false, string sound = "")
        {
            GameObject effect = Modules.Asset.LoadEffect(bundle, name, sound, parentToTransform);
            if (effect)
            {
                effect.GetComponent<DestroyOnTimer>().duration = lifetime;
                effect.GetComponent<VFXAttributes>().DoNotPool = true;
            }
            return effect;
        }

        /// <summary>
        /// Wraps LoadEffect and sets applyScale, so the spawn's effect data resizes the effect. The
        /// effect must also carry an EffectComponent.
        /// </summary>
        internal static GameObject LoadScaledEffect(string name, float lifetime, string sound = "")
        {
            GameObject effect = LoadEffect(name, lifetime, sound: sound);
            if (effect)
            {
                effect.GetComponent<EffectComponent>().applyScale = true;
            }
            return effect;
        }

        internal static void AddArcs(GameObject prefab, LightningArcs.Shape shape, int count, float reachMin,
            float reachMax, float width, float lifetime, Material material)
        {
            // A missing prefab is skipped silently, so a failed load never throws here.
            if (!prefab)
            {
                return;
            }

            LightningArcs arcs = prefab.AddComponent<LightningArcs>();
            arcs.shape = shape;
            arcs.count = count;
            arcs.reachMin = reachMin;
            arcs.reachMax = reachMax;
            arcs.width = width;
            arcs.lifetime = lifetime;
            // Positive lifetimes, used for short bursts, get a 0.04 s interval. A lifetime of -1,
            // as on persistent prefabs, gets 0.05 s.
            arcs.interval = lifetime > 0f ? 0.04f : 0.05f;
            arcs.material = material;

            if (material == darkArcMaterial || material == blackArcMaterial)
            {
                // These materials carry their own colour, tint neutral.
                arcs.color = Color.white;
            }
        }

        // Vanilla assets load through Addressables.
        public static T LoadVanillaAsset<T>(string guid) where T : Object
        {
            // WaitForCompletion blocks until the load finishes, so the asset is ready on return. A
            // failed load logs the key and type name and returns null.
            T asset = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(guid).WaitForCompletion();
            if (!asset)
            {
                Log.Error("Could not load vanilla asset " + guid + " as " + typeof(T).Name);
            }

            return asset;
        }
    }
}
