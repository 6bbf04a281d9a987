/*
 * Builds a playable survivor from an asset bundle that sits beside the mod's assembly. Initialize
 * stores the singleton, loads the bundle and, only if that works, runs InitializeCharacter.
 * InitializeCharacter builds the body prefab from the subclass's BodyInfo, adds a CharacterModel
 * to the bundle's model, clones the lobby display, and registers the body and a SurvivorDef in the
 * shared content pack. The four abstract Initialize hooks for machines, skills, skins and master
 * are not called by this class.
 */
using System.Collections.Generic;
using System.IO;
using EntityStates;
using KinematicCharacterController;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace SasukeRinneganMod.Modules.Characters
{
    // A survivor: its bundle, its body prefab built from the BodyInfo, the model and lobby display from
    // the bundle, and the survivor def. The subclass sets up machines, skills, skins and master itself.
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>
    {
        /// <summary>
        /// Set at the start of Initialize, before the bundle is checked, so it is assigned even
        /// when loading stops early.
        /// </summary>
        public static T instance;

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        /// <summary>
        /// A new empty array on every read; InitializeCharacter reads it once so the body and the
        /// display use the same entries.
        /// </summary>
        public virtual CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[0];
        public abstract UnlockableDef characterUnlockableDef { get; }
        public virtual ItemDisplaysBase itemDisplays => null;

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        // The bundle ships beside the mod's assembly.
        public virtual void Initialize()
        {
            instance = this as T;

            // The folder is the one holding the assembly of SurvivorBase, and the bundle file must
            // sit there under assetBundleName.
            string folder = Path.GetDirectoryName(typeof(SurvivorBase<>).Assembly.Location);
            assetBundle = AssetBundle.LoadFromFile(Path.Combine(folder, assetBundleName));
            // A failed load leaves assetBundle null, and returning here keeps InitializeCharacter,
            // which loads every asset from it, from running.
            if (!assetBundle)
            {
                Log.Error($"no asset bundle {assetBundleName} in {folder}: {bodyName} is not loaded");
                return;
            }

            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            // Each property is read once, since a subclass may build a new BodyInfo or array on
            // every read and the body, model and display must agree.
            BodyInfo info = bodyInfo;
            CustomRendererInfo[] rendererInfos = customRendererInfos;

            bodyPrefab = CreateBodyPrefab(info);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();

            // The model object is found through the ModelLocator that CreateBodyPrefab set up, so
            // the body has to be built first.
            characterModelObject = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            prefabCharacterModel = characterModelObject.AddComponent<CharacterModel>();
            prefabCharacterModel.body = prefabCharacterBody;
            // Uses the ChildLocator the model shipped with or the one CreateModel filled in; names
            // it cannot resolve are skipped with a warning.
            prefabCharacterModel.baseRendererInfos = RendererInfos(characterModelObject, rendererInfos);

            // May be null when the bundle lacks the display prefab, and the SurvivorDef then gets
            // a null display.
            displayPrefab = CreateDisplayPrefab(rendererInfos);

            // The body goes into the content pack before the SurvivorDef that points to it;
            // Content ignores a second add of the same prefab.
            Content.AddCharacterBodyPrefab(bodyPrefab);
            RegisterSurvivor(info);
        }

        /// <summary>
        /// Declared for the subclass; nothing in this class calls them, so the subclass decides
        /// when and in what order they run.
        /// </summary>
        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();

        // The body: stats from the BodyInfo, a capsule 1.82 m tall with the model standing at its feet,
        // and the model (with its hurt box) from the bundle.
        private GameObject CreateBodyPrefab(BodyInfo info)
        {
            // A null or empty BodyInfo name falls back to the class's bodyName.
            GameObject body = Prefabs.NewPrefab(string.IsNullOrEmpty(info.bodyName) ? bodyName : info.bodyName, true);

            // The body origin is the capsule's centre: the capsule is 1.82 tall and centred at
            // zero, so -0.91 is its bottom, and the pivot and aim origin at 0.7 sit 1.61 above the
            // feet.
            Transform modelBase = Child(body.transform, "ModelBase", new Vector3(0f, -0.91f, 0f));
            Transform cameraPivot = Child(body.transform, "CameraPivot", new Vector3(0f, 0.7f, 0f));
            Transform aimOrigin = Child(body.transform, "AimOrigin", new Vector3(0f, 0.7f, 0f));
            GameObject model = CreateModel(modelBase);

            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseNameToken = info.bodyNameToken;
            characterBody.subtitleNameToken = info.subtitleNameToken;
            characterBody.portraitIcon = info.characterPortrait;
            characterBody.bodyColor = info.bodyColor;
            characterBody._defaultCrosshairPrefab = info.crosshair;
            characterBody.preferredPodPrefab = info.podPrefab;
            characterBody.aimOriginTransform = aimOrigin;
            characterBody.hullClassification = HullClassification.Human;
            characterBody.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;

            // the usual growth per level: 30% health, 20% regen and damage
            characterBody.baseMaxHealth = info.maxHealth;
            // With BodyInfo's defaults, 100 health gains 30 per level, 1 regen gains 0.2 and 12
            // damage gains 2.4; armor and move speed stay flat.
            characterBody.levelMaxHealth = info.maxHealth * 0.3f;
            characterBody.baseRegen = info.healthRegen;
            characterBody.levelRegen = info.healthRegen * 0.2f;
            characterBody.baseArmor = info.armor;
            characterBody.levelArmor = 0f;
            characterBody.baseDamage = info.damage;
            characterBody.levelDamage = info.damage * 0.2f;
            characterBody.baseMoveSpeed = info.moveSpeed;
            characterBody.levelMoveSpeed = 0f;
            characterBody.baseJumpCount = info.jumpCount;
            // Jump power, acceleration, attack speed, crit and sprint multiplier are fixed here
            // and are not taken from the BodyInfo.
            characterBody.baseJumpPower = 15f;
            characterBody.baseAcceleration = 80f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.baseCrit = 1f;
            characterBody.sprintingSpeedMultiplier = 1.45f;

            body.AddComponent<TeamComponent>();
            HealthComponent health = body.AddComponent<HealthComponent>();
            body.AddComponent<InputBankTest>();
            body.AddComponent<SkillLocator>();

            // The collider and the kinematic motor get the same 0.5 radius and 1.82 height with no
            // offset, so movement and collision use one shape.
            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 1.82f;
            capsule.center = Vector3.zero;
            KinematicCharacterMotor kinematic = body.AddComponent<KinematicCharacterMotor>();
            kinematic.Capsule = capsule;
            kinematic.SetCapsuleDimensions(0.5f, 1.82f, 0f);
            CharacterMotor motor = body.AddComponent<CharacterMotor>();
            motor.mass = 100f;
            motor.airControl = 0.25f;

            CharacterDirection direction = body.AddComponent<CharacterDirection>();
            // Turning is applied to the model base, which carries the model with it.
            direction.targetTransform = modelBase;
            direction.turnSpeed = 720f;

            ModelLocator modelLocator = body.AddComponent<ModelLocator>();
            modelLocator.modelTransform = model.transform;
            modelLocator.modelBaseTransform = modelBase;

            CameraTargetParams camera = body.AddComponent<CameraTargetParams>();
            camera.cameraPivotTransform = cameraPivot;

            CharacterDeathBehavior death = body.AddComponent<CharacterDeathBehavior>();
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            SetStateOnHurt hurt = body.AddComponent<SetStateOnHurt>();
            hurt.canBeHitStunned = false;
            body.AddComponent<NetworkStateMachine>();

            // Runs last so the HealthComponent added above exists and can be linked to every hurt
            // box.
            AddHurtBox(model, health);
            return body;
        }

        private static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        // The bundle's model under the model base; a missing one leaves an empty model so the body still stands.
        private GameObject CreateModel(Transform modelBase)
        {
            GameObject asset = assetBundle.LoadAsset<GameObject>(modelPrefabName);
            GameObject model;
            if (asset)
            {
                // The bundle asset is cloned as a new prefab, so the changes below do not touch
                // the bundle's own copy.
                model = PrefabAPI.InstantiateClone(asset, modelPrefabName, false);
            }
            else
            {
                Log.ErrorAssetBundle(modelPrefabName, assetBundle.name);
                model = Prefabs.NewPrefab(modelPrefabName, false);
            }
            // Local position and rotation are zeroed so the model's origin sits at the model base,
            // the body's feet.
            model.transform.SetParent(modelBase, false);
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;

            // A ChildLocator is built only for a model that has none, so a shipped locator's names
            // are kept as they are.
            if (!model.GetComponent<ChildLocator>()) FillChildLocator(model);
            return model;
        }

        // A model without a ChildLocator gets one naming every part under it.
        private static void FillChildLocator(GameObject model)
        {
            // Every descendant, inactive ones too, is listed under its own object name; the model
            // root itself is left out.
            List<ChildLocator.NameTransformPair> pairs = new List<ChildLocator.NameTransformPair>();
            foreach (Transform part in model.GetComponentsInChildren<Transform>(true))
            {
                if (part != model.transform) pairs.Add(new ChildLocator.NameTransformPair { name = part.name, transform = part });
            }
            model.AddComponent<ChildLocator>().transformPairs = pairs.ToArray();
        }

        // The model's own hurt boxes if it ships some, else one capsule around the whole body.
        private static void AddHurtBox(GameObject model, HealthComponent health)
        {
            HurtBoxGroup group = model.GetComponent<HurtBoxGroup>();
            if (!group) group = model.AddComponent<HurtBoxGroup>();

            // Existing hurt boxes are found even on inactive children; a default one is made only
            // when there are none.
            HurtBox[] boxes = model.GetComponentsInChildren<HurtBox>(true);
            if (boxes.Length == 0)
            {
                Transform main = new GameObject("MainHurtbox").transform;
                main.SetParent(model.transform, false);
                main.gameObject.layer = LayerIndex.entityPrecise.intVal;
                CapsuleCollider collider = main.gameObject.AddComponent<CapsuleCollider>();
                collider.radius = 0.5f;
                collider.height = 1.82f;
                // Centred 0.91 above the model origin, which sits at the body's feet, so this box
                // matches the 1.82 body capsule.
                collider.center = new Vector3(0f, 0.91f, 0f);
                HurtBox box = main.gameObject.AddComponent<HurtBox>();
                box.isBullseye = true;
                box.damageModifier = HurtBox.DamageModifier.Normal;
                boxes = new[] { box };
            }

            // Each box is linked to the body's health and the group and numbered by its place in
            // the array, so boxes[0] (the default one, or the first found) becomes the main hurt
            // box.
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].healthComponent = health;
                boxes[i].hurtBoxGroup = group;
                boxes[i].indexInGroup = (short)i;
            }
            group.hurtBoxes = boxes;
            group.mainHurtBox = boxes[0];
        }

        // Each named renderer with the material given for it (or its own).
        private static CharacterModel.RendererInfo[] RendererInfos(GameObject model, CustomRendererInfo[] infos)
        {
            ChildLocator locator = model.GetComponent<ChildLocator>();
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            // Entries keep the order of infos, and a skipped name shifts the later ones down; on a
            // model with no ChildLocator, every entry is skipped.
            foreach (CustomRendererInfo info in infos)
            {
                Transform child = locator ? locator.FindChild(info.childName) : null;
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Log.Warning($"{model.name} has no renderer {info.childName}");
                    continue;
                }
                // A null material in the info keeps the renderer's own shared material, and shadow
                // casting is always on.
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = info.material ? info.material : renderer.sharedMaterial,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = info.ignoreOverlays
                });
            }
            return rendererInfos.ToArray();
        }

        // The lobby model, wearing the same materials as the body's.
        private GameObject CreateDisplayPrefab(CustomRendererInfo[] rendererInfos)
        {
            GameObject asset = assetBundle.LoadAsset<GameObject>(displayPrefabName);
            if (!asset)
            {
                Log.ErrorAssetBundle(displayPrefabName, assetBundle.name);
                return null;
            }
            GameObject display = PrefabAPI.InstantiateClone(asset, displayPrefabName, false);
            // Uses a CharacterModel found anywhere in the clone, or adds one to the root.
            CharacterModel model = display.GetComponentInChildren<CharacterModel>();
            if (!model) model = display.AddComponent<CharacterModel>();
            // Renderer names are looked up on the CharacterModel's object if it has a
            // ChildLocator, and otherwise on the display root; with no locator there, every entry
            // is skipped with a warning.
            model.baseRendererInfos = RendererInfos(model.gameObject.GetComponent<ChildLocator>() ? model.gameObject : display, rendererInfos);
            return display;
        }

        private void RegisterSurvivor(BodyInfo info)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = bodyName;
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = info.bodyColor;
            survivorDef.displayNameToken = info.bodyNameToken;
            // Tokens are built from survivorTokenPrefix: a prefix of P_ gives P_DESCRIPTION,
            // P_OUTRO_FLAVOR and P_OUTRO_FAILURE.
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = info.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;
            survivorDef.hidden = false;
            Content.AddSurvivorDef(survivorDef);
        }
    }
}
