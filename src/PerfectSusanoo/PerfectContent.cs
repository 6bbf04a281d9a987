/*
 * Builds and registers everything full Susanoo needs in one pass from Init. That covers four
 * buffs, the four in-form skills and their entity states, the meteor projectile and its crash
 * effect, material draw order, the menu choice with its unlock, and the FormDefinition handed to
 * FormController. The definition takes the Ōgi's gauge buff, gauge maximum and key, so both forms
 * draw on one gauge. Afterwards, Shown and Transformed tell other code whether a body is in this
 * form, and a RecalculateStatsAPI hook applies the form's bonuses while the form buff is on. Init
 * has to run before any public static field here is read; until then they are all null.
 */
using System;
using System.Reflection;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2.Projectile;
using SasukeRinneganMod.Forms;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo
{
    // Full Susanoo. Earned, not bought: the unlock asks for the Ōgi to only ever be cast with
    // the gauge full.
    public static class PerfectContent
    {
        /// <summary>
        /// Passed as formRenderers in the definition. Each name has a material with the same
        /// suffix, and SortMaterials orders those materials.
        /// </summary>
        public static readonly string[] renderers =
        {
            "SasukeRinneganPerfect", "SasukeRinneganPerfectPlate", "SasukeRinneganPerfectEye",
            "SasukeRinneganPerfectFire", "SasukeRinneganPerfectHair", "SasukeRinneganPerfectSword", "SasukeRinneganPerfectGlint",
        };

        /// <summary>
        /// Shared by the three hidden buffs and the definition's color.
        /// </summary>
        public static readonly Color violet = new Color(0.62f, 0.40f, 1f);

        /// <summary>
        /// Shown compares bodies against this exact reference, so it only matches once Init has
        /// assigned it.
        /// </summary>
        public static FormDefinition definition;
        public static SkillDef choice;
        public static SkillDef ogiChoice;
        /// <summary>
        /// The same identifier string as PerfectSusanooAchievement.unlockableIdentifier, which is
        /// how granting that achievement unlocks this choice.
        /// </summary>
        public static UnlockableDef unlockable;

        /// <summary>
        /// Having this buff on the body is what Transformed and the stat hook test for, so it marks
        /// actually fighting in the form.
        /// </summary>
        public static BuffDef formBuff;
        public static BuffDef exhaustedBuff;
        /// <summary>
        /// Read only by the stat hook. It slows the body only while formBuff is also present.
        /// </summary>
        public static BuffDef chargingBuff;
        public static BuffDef wrappedBuff;

        public static SkillDef slashes;
        public static SkillDef takemikazuchi;
        public static SkillDef wings;
        public static SkillDef meteors;

        /// <summary>
        /// Stays null if the Bandit shiv fails to load; meteorCrashEffect stays null if the crush
        /// effect is missing.
        /// </summary>
        public static GameObject meteorProjectile;
        public static GameObject meteorCrashEffect;

        public static void Init(SasukeRinneganSurvivor survivor, GameObject bodyPrefab, AssetBundle bundle, OgiDefinition ogi)
        {
            // The buffs are created first because the definition, the skills' states and the stat
            // hook all refer to them.
            formBuff = Modules.Content.CreateAndAddBuff("SasukeRinneganPerfect", null, violet, false, false);
            formBuff.isHidden = true;

            chargingBuff = Modules.Content.CreateAndAddBuff("SasukeRinneganPerfectGathering", null, violet, false, false);
            chargingBuff.isHidden = true;

            wrappedBuff = Modules.Content.CreateAndAddBuff("SasukeRinneganPerfectWrapped", null, violet, false, false);
            wrappedBuff.isHidden = true;

            // A hollow, grey buff: the cost of running the form dry. Falls back to the passive
            // art when no bespoke icon exists.
            exhaustedBuff = Modules.Content.CreateAndAddBuff(
                "SasukeRinneganPerfectSpent",
                bundle.LoadAsset<Sprite>("texSasukeRinneganPerfectSpentIcon") ?? bundle.LoadAsset<Sprite>("texSasukeRinneganPassiveIcon"),
                new Color(0.45f, 0.40f, 0.55f),
                false, false);

            // Falls back to the Ōgi icon. This one sprite is reused for the menu choice, the
            // unlock and the definition.
            Sprite icon = Icon(bundle, "texSasukeRinneganPerfectIcon", "texSasukeRinneganOgiIcon");

            PerfectTokens.Init();
            // The lambda binds the bundle, so CreateSkills only passes the wanted name and its
            // fallback.
            CreateSkills((name, fallback) => Icon(bundle, name, fallback));
            // Can return early and leave meteorProjectile null; the rest of Init still runs.
            CreateMeteors();
            SortMaterials(bundle);

            // The accessible form entered the menu first, so it stays on [B] and full Susanoo
            // becomes the variant. SetSkillVariant replaces the whole call-out, so both forms,
            // both sub-skills and both unlocks go in through the one call.
            ogiChoice = FormChoice.Variant("SasukeRinneganChoiceOgi",
                "QUANENIA_SASUKERINNEGAN_OGI_NAME", "QUANENIA_SASUKERINNEGAN_OGI_DESCRIPTION", ogi.icon);
            choice = FormChoice.Variant("SasukeRinneganChoicePerfect",
                "QUANENIA_SASUKERINNEGAN_PERFECT_NAME", "QUANENIA_SASUKERINNEGAN_PERFECT_DESCRIPTION", icon);
            // Created before FormChoice.Add, which pairs it with the second choice.
            unlockable = Modules.Content.CreateAndAddUnlockbleDef(
                "Skills.Quanenia.SasukeRinnegan.Perfect", "QUANENIA_SASUKERINNEGAN_PERFECT_NAME", icon);
            // The two arrays pair up by index. ogiChoice gets a null unlock, so it is open from
            // the start; choice needs unlockable.
            FormChoice.Add(bodyPrefab, new[] { ogiChoice, choice }, new UnlockableDef[] { null, unlockable });

            // Reads slashes, takemikazuchi, wings and meteors, so CreateSkills must already have
            // run or these slots would be null.
            definition = new FormDefinition
            {
                bodyName = survivor.bodyName,
                choice = choice,
                formBuff = formBuff,
                gaugeBuff = ogi.gaugeBuff,
                gaugeMax = ogi.gaugeMax,
                enterThreshold = PerfectStaticValues.enterThreshold,
                drainPerSecond = PerfectStaticValues.drainPerSecond,
                key = ogi.key,
                primary = slashes,
                secondary = takemikazuchi,
                utility = wings,
                special = meteors,
                formRenderers = renderers,
                normalRenderers = new string[0],
                animatorParameter = "Susanoo",
                modelScale = 1.0f,
                cameraPosition = new Vector3(0f, PerfectStaticValues.cameraHeight, PerfectStaticValues.cameraDepth),
                cameraPivotOffset = PerfectStaticValues.cameraPivot,
                nameToken = "QUANENIA_SASUKERINNEGAN_PERFECT_NAME",
                descriptionToken = "QUANENIA_SASUKERINNEGAN_PERFECT_DESCRIPTION",
                icon = icon,
                color = violet,
                enterState = () => new PerfectEnter(),
                exitState = () => new PerfectExit(),
                onServerRanDry = body => body.AddTimedBuff(exhaustedBuff, PerfectStaticValues.exhaustedDuration),
                // Whatever is left in the gauge on leaving the form is banked as latent Susanoo.
                onServerLeftover = (body, left) => LatentSusanoo.Grant(
                    body, Mathf.FloorToInt(left / PerfectStaticValues.leftoverPerPoint)),
            };
            // Registers the definition so FormController.DefinitionOf can return it. Then it puts
            // a FormController on the body prefab, so every body spawned from it carries one.
            FormController.Register(definition);
            bodyPrefab.AddComponent<FormController>();

            FormUnlock.Init();
            PerfectSusanooAchievement.Tokens();

            // Subscribed last, once formBuff and chargingBuff both exist for the hook to test.
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        // True while the form is around the body, whatever the skeleton is doing.
        public static bool Shown(CharacterBody body)
        {
            // Also requires the shown form to be this definition, so a body shown in another
            // registered form returns false.
            return body && FormController.Shown(body) && FormController.DefinitionOf(body) == definition;
        }

        // True only while actually fighting inside it. The skeleton holds an empty one of these,
        // which is why Shown exists as well.
        public static bool Transformed(CharacterBody body)
        {
            // Only checks the buff, so it is false for every body before Init creates formBuff.
            return body && formBuff && body.HasBuff(formBuff);
        }

        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // One early return covers a missing sender, Init not yet run and a body outside the
            // form. Because of it, chargingBuff does nothing on its own.
            if (!sender || !formBuff || !sender.HasBuff(formBuff))
            {
                return;
            }

            // These add on top of other sources. The damage term grows linearly: two
            // manifestations add twice manifestationBonus to the multiplier, and none add nothing.
            args.armorAdd += PerfectStaticValues.armor;
            args.moveSpeedMultAdd += PerfectStaticValues.moveSpeedBonus;
            // Rinnegan's Susanoo: each unlocked manifestation adds to the beating inside.
            args.damageMultAdd += PerfectStaticValues.manifestationBonus * LatentSusanoo.Manifestations(sender);

            // Held from the start of the charge until the Chidori leaves the hand, bringing
            // movement down to 45%.
            if (sender.HasBuff(chargingBuff))
            {
                // RecalculateStatsAPI divides speed by one plus the reduction total. With a share
                // of 0.45, adding 1/0.45 − 1 ≈ 1.22 divides speed by about 2.22, leaving 45%.
                args.moveSpeedReductionMultAdd += 1f / PerfectStaticValues.takeMoveShare - 1f;
            }
        }

        // ------------------------------------------------------------------ skills

        private static void CreateSkills(Func<string, string, Sprite> icon)
        {
            // Every skill token below is this prefix plus a slot name and _NAME or _DESCRIPTION.
            string prefix = "QUANENIA_SASUKERINNEGAN_PERFECT_";

            // A stepped skill: each cast plays the next step of the PerfectSlash combo on the
            // Weapon machine.
            var slash = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo(
                "SasukeRinneganPerfectSlashes",
                prefix + "PRIMARY_NAME",
                prefix + "PRIMARY_DESCRIPTION",
                icon("texSasukeRinneganPerfectPrimaryIcon", "texSasukeRinneganPrimaryIcon"),
                new SerializableEntityStateType(typeof(PerfectSlash)),
                "Weapon",
                true));
            // Steps run 1, 2, 3 and then wrap around.
            slash.stepCount = 3;
            // Outlives the sweep plus the turn back around, so the next step lands rather than
            // waiting on a fresh cast animation.
            slash.stepGraceDuration = 0.7f;
            slashes = slash;

            // One stock, and mustKeyPress means holding the key will not re-fire it once the
            // cooldown ends. Sprinting neither cancels it nor is cancelled by it.
            takemikazuchi = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeRinneganPerfectTakemikazuchi",
                skillNameToken = prefix + "SECONDARY_NAME",
                skillDescriptionToken = prefix + "SECONDARY_DESCRIPTION",
                skillIcon = icon("texSasukeRinneganPerfectSecondaryIcon", "texSasukeRinneganSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(PerfectChidoriGather)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = PerfectStaticValues.takeCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
            });

            // Runs on the Body machine rather than Weapon, so it can overlap a Weapon-machine
            // skill such as the slashes. It holds rushCharges stocks and regains one per recharge
            // interval.
            wings = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeRinneganPerfectWings",
                skillNameToken = prefix + "UTILITY_NAME",
                skillDescriptionToken = prefix + "UTILITY_DESCRIPTION",
                skillIcon = icon("texSasukeRinneganPerfectUtilityIcon", "texSasukeRinneganUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(PerfectRush)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = PerfectStaticValues.rushCooldown,
                baseMaxStock = PerfectStaticValues.rushCharges,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
            });

            // PrioritySkill lets the meteor cast interrupt any running state whose minimum
            // priority is lower.
            meteors = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeRinneganPerfectMeteors",
                skillNameToken = prefix + "SPECIAL_NAME",
                skillDescriptionToken = prefix + "SPECIAL_DESCRIPTION",
                skillIcon = icon("texSasukeRinneganPerfectSpecialIcon", "texSasukeRinneganSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(PerfectMeteorCast)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = PerfectStaticValues.meteorCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
            });

            // All nine states used by the form, including those not bound directly to a skill
            // slot, are registered so they can be serialized and sent by type over the network.
            foreach (var type in new[]
            {
                typeof(PerfectEnter), typeof(PerfectExit), typeof(PerfectSlash),
                typeof(PerfectChidoriGather), typeof(PerfectChidoriRush), typeof(PerfectChidoriStrike),
                typeof(PerfectRush), typeof(PerfectMeteorCast), typeof(PerfectFlying),
            })
            {
                Modules.Content.AddEntityState(type);
            }
        }

        // A normally-fired solid projectile, built on Bandit's shiv.
        private static void CreateMeteors()
        {
            // A base-game prefab loaded at runtime. If it is missing, no meteor exists at all.
            GameObject shiv = SasukeAssets.LoadVanillaAsset<GameObject>(
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Bandit2.Bandit2ShivProjectile_prefab);
            if (!shiv)
            {
                return;
            }

            // A temporary scene object that only serves as the template for the ghost prefab. It
            // is destroyed right after cloning.
            GameObject ghostHolder = new GameObject("SasukeRinneganPerfectMeteorGhostHolder");
            ghostHolder.AddComponent<PerfectMeteorGhost>();

            // false leaves the ghost out of network registration, since ghosts are local visuals
            // that follow the projectile.
            GameObject ghost = PrefabAPI.InstantiateClone(ghostHolder, "SasukeRinneganPerfectMeteorGhost", false);
            UnityEngine.Object.Destroy(ghostHolder);

            // The ghost keeps its own size instead of copying the projectile's scale.
            ghost.AddComponent<ProjectileGhostController>().inheritScaleFromProjectile = false;
            var vfx = ghost.AddComponent<VFXAttributes>();
            // Never pooled, and always spawned regardless of effect-quality settings.
            vfx.DoNotPool = true;
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;

            // true registers the clone for networking, so the server can spawn it on clients.
            meteorProjectile = PrefabAPI.InstantiateClone(shiv, "SasukeRinneganPerfectMeteor", true);

            // If the shiv has no controller, the proc coefficient and ghost stay as cloned.
            var controller = meteorProjectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.procCoefficient = 1f;
                controller.ghostPrefab = ghost;

                // Looks up either field name by reflection. If one exists, it is set to an empty
                // reference, so the clone carries no ghost address from the shiv; if neither
                // exists, nothing changes.
                FieldInfo address = typeof(ProjectileController).GetField("ghostPrefabAddress")
                    ?? typeof(ProjectileController).GetField("ghostPrefabReference");
                address?.SetValue(controller, new UnityEngine.AddressableAssets.AssetReferenceT<GameObject>(string.Empty));
            }

            // The ball passes through things and scatters fire wherever it finally lands, so it
            // has to come off everything that reacts to being hit or to stopping.
            foreach (var component in meteorProjectile.GetComponentsInChildren<ProjectileSingleTargetImpact>(true))
            {
                // DestroyImmediate removes each one now rather than at the end of the frame, so
                // every later GetComponent call already sees it gone. true permits destroying on
                // the prefab.
                UnityEngine.Object.DestroyImmediate(component, true);
            }
            foreach (var component in meteorProjectile.GetComponentsInChildren<ProjectileImpactExplosion>(true))
            {
                UnityEngine.Object.DestroyImmediate(component, true);
            }
            foreach (var component in meteorProjectile.GetComponentsInChildren<ProjectileStickOnImpact>(true))
            {
                UnityEngine.Object.DestroyImmediate(component, true);
            }
            foreach (var component in meteorProjectile.GetComponentsInChildren<ProjectileDotZone>(true))
            {
                UnityEngine.Object.DestroyImmediate(component, true);
            }

            // Only added when absent, so the prefab never ends up with two.
            if (!meteorProjectile.GetComponent<ProjectileTargetComponent>())
            {
                meteorProjectile.AddComponent<ProjectileTargetComponent>();
            }
            meteorProjectile.AddComponent<PerfectMeteorShot>();

            var flight = meteorProjectile.GetComponent<ProjectileSimple>();
            if (flight)
            {
                flight.desiredForwardSpeed = PerfectStaticValues.meteorSpeed;
                // Flies straight at meteorSpeed and expires after 5 seconds if nothing else ends
                // it.
                flight.lifetime = 5f;
                // Keeps applying the forward speed after launch instead of only at the moment of
                // firing.
                flight.updateAfterFiring = true;
            }

            var body = meteorProjectile.GetComponent<Rigidbody>();
            if (body)
            {
                // Without gravity, the flight stays a straight line along the aim.
                body.useGravity = false;
            }

            var damage = meteorProjectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                // Tags its hits as coming from a special skill.
                damage.damageType = DamageTypeCombo.GenericSpecial;
            }

            Modules.Content.AddProjectilePrefab(meteorProjectile);

            // Crash fx: Chibaku Tensei's ground burst, carrying the hit sound, with a big shake.
            if (SasukeAssets.chibakuCrushEffect)
            {
                // Not network registered; effects reach clients through the effect catalog
                // instead.
                meteorCrashEffect = PrefabAPI.InstantiateClone(
                    SasukeAssets.chibakuCrushEffect, "SasukeRinneganPerfectMeteorCrash", false);

                var effect = meteorCrashEffect.GetComponent<EffectComponent>();
                if (effect)
                {
                    // With applyScale, the scale in each spawn's EffectData sizes the burst.
                    effect.applyScale = true;
                    effect.soundName = SasukeSounds.susanooHit;
                }

                var crashVfx = meteorCrashEffect.GetComponent<VFXAttributes>();
                if (crashVfx)
                {
                    crashVfx.DoNotPool = true;
                }

                var shake = meteorCrashEffect.AddComponent<ShakeEmitter>();
                shake.shakeOnStart = true;
                // A 15 Hz wave of amplitude 1.75, felt within 55 units, fading over 0.3 seconds.
                shake.wave = new Wave { amplitude = 1.75f, frequency = 15f, cycleOffset = 0f };
                shake.duration = 0.3f;
                shake.radius = 55f;
                shake.amplitudeTimeDecay = true;

                // Registering it as an effect def lets EffectManager spawn it by prefab.
                Modules.Content.CreateAndAddEffectDef(meteorCrashEffect);
            }
        }

        // Render queues per material, so the parts of the model layered on top draw in order.
        private static void SortMaterials(AssetBundle bundle)
        {
            // 3000 is Unity's transparent queue; higher queues draw later and so on top. Plate and
            // Sword share 3001, and Hair and Fire share 3004, so neither pair has a set order
            // between its two.
            Sort(bundle, "matSasukeRinneganPerfect", 3000);
            Sort(bundle, "matSasukeRinneganPerfectPlate", 3001);
            Sort(bundle, "matSasukeRinneganPerfectSword", 3001);
            Sort(bundle, "matSasukeRinneganPerfectEye", 3002);
            Sort(bundle, "matSasukeRinneganPerfectGlint", 3003);
            Sort(bundle, "matSasukeRinneganPerfectHair", 3004);
            Sort(bundle, "matSasukeRinneganPerfectFire", 3004);
        }

        private static void Sort(AssetBundle bundle, string name, int queue)
        {
            // A missing material logs a warning and sorting carries on with the next one.
            Material material = bundle.LoadAsset<Material>(name);
            if (material)
            {
                material.renderQueue = queue;
            }
            else
            {
                Log.Warning($"PerfectContent: no material {name} to sort");
            }
        }

        private static Sprite Icon(AssetBundle bundle, string name, string fallback)
        {
            // If both sprites are missing, this returns null and the caller gets no icon.
            return bundle.LoadAsset<Sprite>(name) ?? bundle.LoadAsset<Sprite>(fallback);
        }
    }
}
