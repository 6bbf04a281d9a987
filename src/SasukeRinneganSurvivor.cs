using BepInEx.Configuration;
using KinematicCharacterController;
using R2API;
using RoR2;
using RoR2.WwiseUtils;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Modules.Characters;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Object = UnityEngine.Object;
namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    public class SasukeRinneganSurvivor : SurvivorBase<SasukeRinneganSurvivor>
    {
        public const string SASUKE_PREFIX = "QUANENIA_SASUKERINNEGAN_";

        // The Fresnel rim ramp (shared by every lit Sasuke part).
        private static Texture2D rimRamp;

        // The shared Ogi (Indra's Arrow) definition.
        public static OgiDefinition ogi;

        //used when building your character's AssetBundle
        public override string assetBundleName => "sasukerinneganbundle";

        //the name of the prefab GameObject for your survivor's body. unique to every character.
        //if you're making a new character, ensure this is unique otherwise you will clash with another character
        public override string bodyName => "SasukeRinneganBody";

        //the name of the character master used for the AI
        public override string masterName => "SasukeRinneganMonsterMaster";

        //the names of the model and lobby display prefabs in the assetbundle
        public override string modelPrefabName => "mdlSasukeRinnegan";
        public override string displayPrefabName => "SasukeRinneganDisplay";

        //the token prefix used for every language token of this character
        public override string survivorTokenPrefix => SASUKE_PREFIX;

        // Lean and fast, to match the sword-and-teleport kit.
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = SASUKE_PREFIX + "NAME",
            subtitleNameToken = SASUKE_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texSasukeRinneganIcon"),
            bodyColor = new Color(0.62f, 0.40f, 1f),

            sortPosition = 107f,

            crosshair = Modules.Asset.LoadCrosshair("SimpleDot"),
            podPrefab = null,

            maxHealth = 120f,
            healthRegen = 1.50f,
            armor = 12f,

            damage = 12f,

            moveSpeed = 7.5f,

            jumpCount = 2
        };

        // Per-mesh materials: each named mesh gets its own material built in code. The body, sword and final
        // form are lit with a violet rim, the eyes glow without a rim, the marks and cloth are cutouts (the
        // cloth double-sided), and the Susanoo parts and the final-fight marks use their bundle materials
        // without overlays.
        public override CustomRendererInfo[] customRendererInfos
        {
            get
            {
                var infos = new List<CustomRendererInfo>
                {
                    new CustomRendererInfo { childName = "SasukeRinneganBody", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matSasukeRinneganBody"), 0.16f, 0.9f) },
                    new CustomRendererInfo { childName = "SasukeRinneganEyeL", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matSasukeRinneganEyeL"), 0.6f, 0f) },
                    new CustomRendererInfo { childName = "SasukeRinneganEyeR", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matSasukeRinneganEyeR"), 0.6f, 0f) },
                    new CustomRendererInfo { childName = "SasukeRinneganMark", material = Cutout(Modules.Materials.LoadMaterial(assetBundle, "matSasukeRinneganMark")) },
                    new CustomRendererInfo { childName = "SasukeRinneganSword", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matSasukeRinneganSword"), 0.16f, 1.4f) },
                    new CustomRendererInfo { childName = "SasukeRinneganSusanooBlade", material = assetBundle.LoadAsset<Material>("matSasukeRinneganSusanooBlade"), ignoreOverlays = true },
                    new CustomRendererInfo { childName = "SasukeRinneganSusanooFlame", material = assetBundle.LoadAsset<Material>("matSasukeRinneganSusanooFlame"), ignoreOverlays = true },
                    new CustomRendererInfo { childName = "SasukeRinneganFinalBody", material = Lit(Modules.Materials.LoadMaterial(assetBundle, "matSasukeRinneganFinalBody"), 0.16f, 0.9f) },
                    new CustomRendererInfo { childName = "SasukeRinneganFinalCloth", material = Modules.Materials.SetCull(Cutout(Lit(Modules.Materials.LoadMaterial(assetBundle, "matSasukeRinneganFinalCloth"), 0.16f, 0.9f)), false) },
                    new CustomRendererInfo { childName = "SasukeRinneganFinalCloth2", material = Modules.Materials.SetCull(Cutout(Lit(Modules.Materials.LoadMaterial(assetBundle, "matSasukeRinneganFinalCloth2"), 0.16f, 0.9f)), false) },
                };

                // Each final-fight mark loads a material named "mat" plus the child name, so the
                // material names in the bundle must match the mark names.
                foreach (var mark in SasukeSkins.finalFightMarks)
                    infos.Add(new CustomRendererInfo { childName = mark, material = assetBundle.LoadAsset<Material>("mat" + mark), ignoreOverlays = true });

                return infos.ToArray();
            }
        }

        // Thresholded alpha for the cutout surfaces (marks, cloth).
        private static Material Cutout(Material material)
        {
            // A material that failed to load is passed through unchanged.
            if (material)
            {
                material.EnableKeyword("CUTOUT");
                material.SetFloat("_EnableCutout", 1f);
            }
            return material;
        }

        // The lit + violet-Fresnel look every normal mesh wears: emission with the diffuse as its mask,
        // and a violet rim.
        private static Material Lit(Material material, float glow, float rim)
        {
            if (!material) return material;
            // The diffuse becomes the emission mask only when the material has no emission texture
            // of its own; an existing one is kept.
            if (!material.GetTexture("_EmTex")) material.SetTexture("_EmTex", material.mainTexture);
            Modules.Materials.SetEmission(material, glow, Color.white);
            // A rim of zero or less, as on the eyes, gives emission only, with no Fresnel keyword
            // or ramp.
            if (rim <= 0f) return material;

            material.EnableKeyword("FRESNEL_EMISSION");
            material.SetFloat("_FEON", 1f);
            material.SetTexture("_FresnelRamp", RimRamp());
            material.SetTexture("_FresnelMask", Texture2D.whiteTexture);
            material.SetFloat("_FresnelPower", 3.2f);
            material.SetFloat("_FresnelBoost", rim);
            return material;
        }

        // The rim ramp: black until the grazing angle, then violet, with a pale moon tint at the very peak.
        private static Texture2D RimRamp()
        {
            if (rimRamp) return rimRamp;

            var rim = new Texture2D(64, 4, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            rim.name = "texSasukeRinneganRim";
            // The texture is cached before it is filled, and every later call returns the same
            // instance, so all lit materials share one ramp. Rows are identical; only x varies.
            rimRamp = rim;

            var violet = new Color(0.45f, 0.38f, 0.8f);
            var moon = new Color(0.85f, 0.85f, 1f);
            for (var x = 0; x < 64; x++)
            {
                // For example, at x = 32, t ≈ 0.508 and InverseLerp(0.45, 0.82) ≈ 0.157, so the
                // rim is still mostly black. It reaches full violet at t = 0.82, and the moon tint
                // starts blending in from t = 0.85.
                var t = x / 63f;
                var c = Color.Lerp(Color.black, violet, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.45f, 0.82f, t)));
                c = Color.Lerp(c, moon, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.85f, 1f, t)));
                for (var y = 0; y < 4; y++) rim.SetPixel(x, y, c);
            }
            rim.Apply();
            return rim;
        }

        //if you're not using a UnlockableDef for your character, then keep this null
        public override UnlockableDef characterUnlockableDef => null;

        //if you're only using one character, keep this null
        public override ItemDisplaysBase itemDisplays => null;

        //the assetbundle to get your character's assets from. DO NOT unload this using AssetBundle.Unload(), as it will unload your model from the game
        public override AssetBundle assetBundle { get; protected set; }

        //the body prefab of your character
        public override GameObject bodyPrefab { get; protected set; }

        //the base CharacterBody of your character
        public override CharacterBody prefabCharacterBody { get; protected set; }

        //the model object of your character
        public override GameObject characterModelObject { get; protected set; }

        //the CharacterModel of your character
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        // Create everything for a new character.
        public override void InitializeCharacter()
        {
            base.InitializeCharacter();

            // Scale the whole model up a touch; the same scale goes on the lobby display so the menu shows
            // him at his in-game size.
            characterModelObject.transform.localScale = Vector3.one * SasukeStaticValues.modelScale;
            // The display prefab may be missing, so every use of it is null-checked.
            if (displayPrefab) displayPrefab.transform.localScale = Vector3.one * SasukeStaticValues.modelScale;

            // Wwise soundbanks this character needs.
            Modules.StormVoice.Init("SasukeRinnegan_Voices.bnk", "SasukeRinnegan_Sfx.bnk");

            SasukeDamage.Init();
            SasukeStates.Init();
            SasukeTokens.Init();
            SasukeBuffs.Init(assetBundle);
            SasukeAssets.Init(assetBundle); //effect/sound prefabs the skills spawn or play

            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            AdditionalBodySetup();

            InitializeOgi();
            PerfectSusanoo.PerfectContent.Init(this, bodyPrefab, assetBundle, ogi);

            AddHooks();

            // The kizuna bonds.
            SasukeKizuna.Init();
            Boss.RinneganBoss.Init(bodyPrefab, assetBundle); //the rival boss and his items, cloned from the finished body
        }

        private void AdditionalBodySetup()
        {
            // Melee connects come from his sword-swing hitboxes.
            AddHitboxes();

            // New bodies start in the intro state instead of the default one.
            prefabCharacterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(SasukeIntro));

            // The sword trail, the blade current and the model tilt ship as components on the model.
            characterModelObject.AddComponent<BladeTrail>();
            characterModelObject.AddComponent<BladeCurrent>();
            characterModelObject.AddComponent<ModelTilt>();

            // The latent Susanoo presence on the body.
            bodyPrefab.AddComponent<SusanooPresence>();

            // Commando's death state.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState =
                new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));

            Modules.Ragdoll.Setup(characterModelObject);

            // His voice lines on the body, plus the lobby greeting on the display model; both load his soundbanks.
            bodyPrefab.AddComponent<SasukeVoice>();
            if (displayPrefab) displayPrefab.AddComponent<SasukeLobbyVoice>();

            // The null check skips a missing display prefab. The body and the display each get
            // their own loader.
            foreach (var spawned in new[] { bodyPrefab, displayPrefab })
                if (spawned) spawned.AddComponent<SoundbankLoader>().soundbankStrings = SasukeSounds.soundbanks;
        }

        public void AddHitboxes()
        {
            // A forward hitbox for the combo swings, a wider cleaving box, and one for the Chidori.
            const float swordScale = 1.4f;  //the sword boxes reach a step further than the Chidori's.

            SasukeRinneganMod.Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "KusanagiGroup", new[]
            {
                CreateHitboxTransform("KusanagiHitbox", new Vector3(0f, 1.1f, 1.3f * swordScale), new Vector3(2.4f, 2.4f, 2.6f) * swordScale),
            });

            SasukeRinneganMod.Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "KusanagiWideGroup", new[]
            {
                CreateHitboxTransform("KusanagiWideHitbox", new Vector3(0f, 1.2f, 1.5f * swordScale), new Vector3(4f, 3.2f, 3.4f) * swordScale),
            });

            SasukeRinneganMod.Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "ChidoriGroup", new[]
            {
                CreateHitboxTransform("ChidoriHitbox", new Vector3(0f, 1.1f, 1.2f), new Vector3(3.4f, 3f, 3.4f)),
            });

            // The Perfect Susanoo's sword sweeps from the ground to its chest and out to its tip, about 7 ahead and to
            // either side; its rushes reach the 3.5 the Chidori rush stops short of its target, and a little past.
            SasukeRinneganMod.Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "PerfectSlashGroup", new[]
            {
                CreateHitboxTransform("PerfectSlashHitbox", new Vector3(0f, 3f, 3.5f), new Vector3(14f, 6f, 7f)),
            });

            SasukeRinneganMod.Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "PerfectRushGroup", new[]
            {
                CreateHitboxTransform("PerfectRushHitbox", new Vector3(0f, 1.5f, 2f), new Vector3(5f, 4f, 4f)),
            });
        }

        private Transform CreateHitboxTransform(string name, Vector3 localPosition, Vector3 size)
        {
            var parentTransform = characterModelObject.transform;
            var hitboxTransform = new GameObject(name).transform;
            hitboxTransform.SetParent(parentTransform, false);
            var ls = parentTransform.lossyScale;
            // Sizes and offsets are given in world units, so each axis is divided by the parent's
            // world scale. For example, with the 1.17 model scale the Kusanagi box's forward
            // offset of 1.3 * 1.4 = 1.82 becomes a local 1.82 / 1.17 ≈ 1.56, which lands back at
            // 1.82 once scaled.
            hitboxTransform.localPosition = new Vector3(localPosition.x / ls.x, localPosition.y / ls.y, localPosition.z / ls.z);
            hitboxTransform.localScale = new Vector3(size.x / ls.x, size.y / ls.y, size.z / ls.z);
            return hitboxTransform;
        }

        public override void InitializeEntityStateMachines()
        {
            // The main "Body" machine plus the Weapon, Slide, Tensei and Ogi machines the skills run on, and Flight.
            SasukeRinneganMod.Modules.Prefabs.ClearEntityStateMachines(bodyPrefab);
            SasukeRinneganMod.Modules.Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(SasukeRinneganMain), typeof(SpawnTeleporterState));
            SasukeRinneganMod.Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            SasukeRinneganMod.Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Slide");
            SasukeRinneganMod.Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Tensei");
            SasukeRinneganMod.Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Ogi");
            SasukeRinneganMod.Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Flight");
        }

        //set up every skill on your survivor
        /// <summary>
        /// Layout: Primary = the Kusanagi five-hit combo; Secondary = the Chidori; Utility = Amenotejikara;
        /// Special = Chibaku Tensei.
        /// </summary>
        public override void InitializeSkills()
        {
            // The existing skills are cleared before the passive and the four slots are added, so
            // each slot family holds only the skills added here.
            Modules.Skills.ClearGenericSkills(bodyPrefab);
            AddPassiveSkill();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();
        }

        private void AddPassiveSkill()
        {
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = SASUKE_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = SASUKE_PREFIX + "PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texSasukeRinneganPassiveIcon")
            };
        }

        // The Kusanagi five-hit combo: one stepped primary that walks the five swings.
        private void AddPrimarySkills()
        {
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);

            var kusanagi = Modules.Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo(
                "SasukeRinneganKusanagi",
                SASUKE_PREFIX + "PRIMARY_KUSANAGI_NAME",
                SASUKE_PREFIX + "PRIMARY_KUSANAGI_DESCRIPTION",
                assetBundle.LoadAsset<Sprite>("texSasukeRinneganPrimaryIcon"),
                new SerializableEntityStateType(typeof(SasukePrimary)),
                "Weapon",
                true)); // agile

            // The five steps advance only while presses come within 0.6 s of each other; after
            // that the combo restarts from the first step.
            kusanagi.stepCount = 5;
            kusanagi.stepGraceDuration = 0.6f;

            Modules.Skills.AddPrimarySkills(bodyPrefab, kusanagi);
        }

        // The Chidori, run on the body machine.
        private void AddSecondarySkills()
        {
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);

            var chidori = Modules.Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeRinneganChidori",
                skillNameToken = SASUKE_PREFIX + "SECONDARY_CHIDORI_NAME",
                skillDescriptionToken = SASUKE_PREFIX + "SECONDARY_CHIDORI_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeRinneganSecondaryIcon"),

                activationState = new SerializableEntityStateType(typeof(ChidoriGather)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.Skill,

                // Two charges on a 5s cooldown.
                baseRechargeInterval = SasukeStaticValues.chidoriCooldown,
                baseMaxStock = SasukeStaticValues.chidoriCharges,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });

            Modules.Skills.AddSecondarySkills(bodyPrefab, chidori);
        }

        // Amenotejikara, the swap, run on the slide machine.
        private void AddUtilitySkills()
        {
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);

            var swap = Modules.Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeRinneganAmenotejikara",
                skillNameToken = SASUKE_PREFIX + "UTILITY_SWAP_NAME",
                skillDescriptionToken = SASUKE_PREFIX + "UTILITY_SWAP_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeRinneganUtilityIcon"),

                activationState = new SerializableEntityStateType(typeof(Amenotejikara)),
                activationStateMachineName = "Slide",
                interruptPriority = InterruptPriority.Skill,

                // Two charges on a 6s cooldown.
                baseRechargeInterval = SasukeStaticValues.swapCooldown,
                baseMaxStock = SasukeStaticValues.swapCharges,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });

            Modules.Skills.AddUtilitySkills(bodyPrefab, swap);
        }

        // Special Skill: Chibaku Tensei, run on its own machine.
        private void AddSpecialSkills()
        {
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);

            var chibaku = Modules.Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "SasukeRinneganChibakuTensei",
                skillNameToken = SASUKE_PREFIX + "SPECIAL_CHIBAKU_NAME",
                skillDescriptionToken = SASUKE_PREFIX + "SPECIAL_CHIBAKU_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texSasukeRinneganSpecialIcon"),

                activationState = new SerializableEntityStateType(typeof(ChibakuTensei)),
                activationStateMachineName = "Tensei",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = SasukeStaticValues.chibakuCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                isCombatSkill = true,
                mustKeyPress = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });

            Modules.Skills.AddSpecialSkills(bodyPrefab, chibaku);
        }

        public override void InitializeSkins()
        {
            // The skins are built in SasukeSkins.
           SasukeSkins.Init(prefabCharacterModel, displayPrefab, assetBundle.LoadAsset<Sprite>("texMainSkin"));
        }

        public override void InitializeCharacterMaster()
        {
            // The AI master (see SasukeAI).
            SasukeAI.Init(bodyPrefab, masterName);
        }

        // The Ogi (Indra's Arrow): a gauge-charged cast bound to a configurable key.
        private void InitializeOgi()
        {
            var gauge = Modules.Content.CreateAndAddBuff("SasukeRinneganOgiGauge", null, Color.white, true, false);
            // The buff's stack count holds the gauge value, so stacking must stay enabled.
            gauge.isHidden = true; //the buff only holds the gauge's state

            ogi = new OgiDefinition
            {
                bodyName = bodyName,
                gaugeBuff = gauge,
                gaugeMax = SasukeStaticValues.gaugeMax,
                castThreshold = SasukeStaticValues.castThreshold, //half the gauge is enough to cast

                key = Modules.Config.BindAndOptions(
                    "Ogi", "Ogi cast key", new BepInEx.Configuration.KeyboardShortcut(KeyCode.X),
                    "Casts his Ogi (Indra's Arrow) once its gauge holds enough"),
                castState = () => new IndraArrow(),
                machineName = "Ogi",
                priority = InterruptPriority.Skill,

                nameToken = SASUKE_PREFIX + "OGI_NAME",
                descriptionToken = SASUKE_PREFIX + "OGI_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texSasukeRinneganOgiIcon"),
                color = new Color(0.62f, 0.40f, 1f)
            };

            // The definition is registered before the controller goes on the body prefab.
            OgiController.Register(ogi);
            OgiMastery.Init();
            bodyPrefab.AddComponent<OgiController>();

            // His health display grows six pips: filled by his tomoe stacks, with points from the latent
            // Susanoo's manifestations.
            Modules.PipHud.Register(new Modules.PipHud.Source
            {
                bodyName = bodyName,
                pips = SasukeStaticValues.tomoeCount,
                filled = body => SasukeBuffs.tomoeBuff ? body.GetBuffCount(SasukeBuffs.tomoeBuff) : 0,
                points = LatentSusanoo.Manifestations,
                color = new Color(0.7f, 0.5f, 1f)
            });
        }

        // Stat, damage and death hooks, plus the Ogi HUD, the damage meter and the hitstop.
        private void AddHooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;

            OgiHud.Init();
            OgiMastery.AddHooks();

            // The damage-meter tab, tagged by SasukeDamage.
            Modules.DamageMeter.Init("Sasuke (Rinnegan)", IsSasuke);
            Modules.DamageMeter.tag = SasukeDamage.Tag;
            Modules.DamageMeter.stageNote = () => SusanooStats.Report() + OgiStats.Report();

            // Sasuke's hits get the shared hitstop.
            Modules.HitStop.Init(IsSasuke);
        }

        public static bool IsSasuke(CharacterBody body)
        {
            // The body catalog may not be ready on early calls; while FindBodyIndex still yields
            // None the field stays None and the lookup is retried on the next call.
            if (sasukeBodyIndex == BodyIndex.None && instance != null)
                sasukeBodyIndex = BodyCatalog.FindBodyIndex(instance.bodyName);
            // Comparing against None as well keeps a body with no index from matching while the
            // cached index is still unresolved.
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == sasukeBodyIndex;
        }

        // Resolved lazily once the body catalog is ready.
        private static BodyIndex sasukeBodyIndex = BodyIndex.None;

        // Slowed foes, the Indra's Arrow armor and the gravity slow.
        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // The reductions add up. A foe that is both slowed and under gravity gets 0.18 + 1.5 =
            // 1.68 added to the reduction.
            if (sender.HasBuff(SasukeBuffs.slowedBuff)) args.moveSpeedReductionMultAdd += SasukeStaticValues.kusanagiMoveSlow;
            if (sender.HasBuff(SasukeBuffs.indraBuff)) args.armorAdd += SasukeStaticValues.indraArmor;
            if (sender.HasBuff(SasukeBuffs.gravityBuff)) args.moveSpeedReductionMultAdd += SasukeStaticValues.chibakuSlow;
        }

        // A direct hit from one of his skills: no damage over time, a real proc coefficient, not the arm's
        // or the Ogi's own damage, and not part of a proc chain.
        private static bool OwnSkill(DamageInfo damageInfo)
        {
            // DoT ticks and zero-proc hits never count toward either gauge.
            if ((damageInfo.damageType.damageType & DamageType.DoT) != 0 || damageInfo.procCoefficient <= 0f) return false;

            if (SasukeDamage.IsArm(damageInfo) || SasukeDamage.IsOgi(damageInfo)) return false;

            return (damageInfo.damageType.damageSource & (DamageSource.Primary | DamageSource.Secondary
                | DamageSource.Utility | DamageSource.Special)) != 0
                && damageInfo.procChainMask.Equals(default(ProcChainMask));
        }

        // Any other hit of his with a real proc coefficient (items and the like).
        private static bool ItemHit(DamageInfo damageInfo)
        {
            // This also matches skill hits, but OnServerDamageDealt checks OwnSkill first, so only
            // the hits OwnSkill rejects reach this branch.
            if ((damageInfo.damageType.damageType & DamageType.DoT) != 0 || damageInfo.procCoefficient <= 0f) return false;
            //the arm's and the Ogi's own damage don't count
            return !SasukeDamage.IsArm(damageInfo) && !SasukeDamage.IsOgi(damageInfo);
        }

        // Server-side reactions to Sasuke's hits: filling the latent Susanoo and the Ogi gauge, igniting
        // Amaterasu, and the extra downward push on kills.
        private static void OnServerDamageDealt(DamageReport report)
        {
            // All gauge and burn changes happen only on the server. A report without a victim body
            // is dropped.
            if (!NetworkServer.active || report == null || !IsSasuke(report.attackerBody) || !report.victimBody) return;

            var attacker = report.attackerBody;
            var damageInfo = report.damageInfo;
            // Hits on himself never fill or charge anything.
            if (attacker == report.victimBody || damageInfo == null) return; //self-damage is ignored

            bool dot = (damageInfo.damageType.damageType & DamageType.DoT) != 0;

            //skill hits fill the latent Susanoo and charge the Ogi; other hits only fill the Susanoo
            if (OwnSkill(damageInfo) && !RinneganKizunaPart.Going(attacker))
            {
                LatentSusanoo.Fill(attacker, damageInfo.procCoefficient, report.victimBody.corePosition);
                // The gauge gains half the proc coefficient per skill hit. At proc 1.0 each hit
                // adds 0.5, so reaching the 50 cast threshold from empty takes 100 such hits.
                OgiGauge.Add(attacker, SasukeStaticValues.gaugePerHit * damageInfo.procCoefficient);
            }
            else if (ItemHit(damageInfo) && !RinneganKizunaPart.Going(attacker))
            {
                LatentSusanoo.Fill(attacker, damageInfo.procCoefficient, report.victimBody.corePosition);
            }

            //an Amaterasu hit on a living target ignites it and notifies the bonds
            if (!dot && SasukeDamage.IsAmaterasu(damageInfo) && report.victim.alive)
            {
                AmaterasuBurn.Ignite(report.victimBody, attacker);
                SasukeKizuna.AmaterasuLanded(report);
            }

            //a primary hit with the smash's force that kills the target re-applies a stronger push
            if (!report.victim.alive && (damageInfo.damageType.damageSource & DamageSource.Primary) != 0
                && Mathf.Abs(damageInfo.force.magnitude - SasukeStaticValues.kusanagiFinisherForce) < 1f)
                report.victim.TakeDamageForce(damageInfo.force.normalized * SasukeStaticValues.kusanagiFinisherKillForce, true, false);
        }

        // Kills by Sasuke charge the Ogi: more for champions and bosses, less for elites, least for the rest.
        private static void OnCharacterDeath(DamageReport report)
        {
            // Kills on himself don't charge the gauge.
            if (!NetworkServer.active || report == null || !IsSasuke(report.attackerBody)
                || report.victimBody == report.attackerBody) return;

            var victim = report.victimBody;
            // A missing victim body falls through to the lowest value, 3. A kill on a champion or
            // boss adds 25, so two such kills reach the 50 cast threshold.
            float gain = victim && (victim.isChampion || victim.isBoss) ? SasukeStaticValues.gaugePerBossKill
                : victim && victim.isElite ? SasukeStaticValues.gaugePerEliteKill : SasukeStaticValues.gaugePerKill;
            // Any kill by him adds to the gauge; unlike hits, this isn't blocked while the kizuna
            // part is going.
            OgiGauge.Add(report.attackerBody, gain);
        }
    }
}
