// Stand-in host for the game itself: loads the plugins and their content packs, builds the catalogs, runs a run, spawns masters/bodies and drives the player's input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace StandIn
{
    // The host's player: the master/body it controls and the buttons/sticks pushed into the body's InputBankTest every step.
    public class PlayerSlot
    {
        public CharacterMaster master;
        public NetworkUser networkUser;
        public LocalUser localUser => LocalUserManager.GetFirstLocalUser();
        public CharacterBody body => master ? master.GetBody() : null;
        public Vector3 move;
        public Vector3 aim = Vector3.forward;
        public bool jump, sprint, interact, skill1, skill2, skill3, skill4;

        public void Hold(SkillSlot slot, bool down)
        {
            switch (slot)
            {
                case SkillSlot.Primary: skill1 = down; break;
                case SkillSlot.Secondary: skill2 = down; break;
                case SkillSlot.Utility: skill3 = down; break;
                case SkillSlot.Special: skill4 = down; break;
            }
        }

        public void ReleaseAll() { jump = sprint = interact = skill1 = skill2 = skill3 = skill4 = false; move = Vector3.zero; }

        internal void Push()
        {
            var b = body;
            var bank = b ? b.GetComponent<InputBankTest>() : null;
            if (!bank) return;
            bank.moveVector = move;
            if (aim.sqrMagnitude > 0f) bank.aimDirection = aim;
            bank.jump.PushState(jump);
            bank.sprint.PushState(sprint);
            bank.interact.PushState(interact);
            bank.skill1.PushState(skill1);
            bank.skill2.PushState(skill2);
            bank.skill3.PushState(skill3);
            bank.skill4.PushState(skill4);
        }
    }

    public static class Game
    {
        public static bool contentLoaded { get; private set; }
        public static readonly List<BaseUnityPlugin> plugins = new List<BaseUnityPlugin>();
        /// <summary>
        /// Only one player is driven here, always through the first local user, whereas the game
        /// can hold several local users and networked players.
        /// </summary>
        public static readonly PlayerSlot Player = new PlayerSlot();
        public static GameEndingDef winEnding, lossEnding;
        private static readonly List<BuffDef> blankBuffs = new List<BuffDef>();
        private static readonly Dictionary<(string body, string skill), int> skillChoices = new Dictionary<(string, string), int>();
        private static readonly Dictionary<string, int> skinChoices = new Dictionary<string, int>();
        private static bool hooked;

        internal static BuffDef BlankBuff(string name, bool isDebuff = false)
        {
            var b = ScriptableObject.CreateInstance<BuffDef>();
            b.name = name;
            b.isDebuff = isDebuff;
            b.canStack = false;
            blankBuffs.Add(b);
            return b;
        }

        // Creates every [BepInPlugin] found (loaded assemblies and the ones next to the host), lets them register their
        // content (everything they build is a template), then collects the content packs and builds the catalogs.
        public static void LoadContent()
        {
            // The game's console is there before the plugins load, and outlives every run and every reset of the world.
            if (!RoR2.Console.instance) new GameObject("Console").AddComponent<RoR2.Console>();
            if (contentLoaded) return;
            Hook();
            CombatVanilla.Register();
            var types = FindPluginTypes();
            var holder = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(holder);
            bool was = World.loading;
            World.loading = true;
            try
            {
                foreach (var t in types)
                {
                    Events.Log("plugin", "loading " + t.FullName);
                    plugins.Add((BaseUnityPlugin)holder.AddComponent(t));
                }
                var packs = ContentManager.LoadAll();
                packs.Add(VanillaPack());
                _ = RoR2Content.Buffs.HiddenInvincibility;
                _ = DLC2Content.Buffs.DisableAllSkills;
                BuildCatalogs(packs);
            }
            finally { World.loading = was; }
            winEnding = ScriptableObject.CreateInstance<GameEndingDef>();
            winEnding.name = winEnding.cachedName = "MainEnding";
            winEnding.isWin = true;
            lossEnding = ScriptableObject.CreateInstance<GameEndingDef>();
            lossEnding.name = lossEnding.cachedName = "StandardLoss";
            contentLoaded = true;
            Events.Log("content", $"{BodyCatalog.bodyCount} bodies, {SkillCatalog.allSkillDefs.Count()} skills, {EffectCatalog.effectCount} effects, {EntityStateCatalog.stateTypes.Count} states, {UnlockableCatalog.unlockableCount} unlockables, {BuffCatalog.buffCount} buffs");
            RoR2Application.RaiseLoad();
        }

        // The vanilla bodies the host offers (the game's own are not here): a basic monster to fight and Mithrix's last phase,
        // and the bond partners of other character mods (by their body names), each a plain body (capsule, motor, health,
        // stun on hurt, default hurt box, "Body" machine on GenericCharacterMain) with an AI master.
        private static ContentPack VanillaPack()
        {
            var pack = new ContentPack { identifier = "StandIn.Vanilla" };
            foreach (var (name, health, damage) in new[] { ("BeetleBody", 80f, 12f), ("BrotherHurtBody", 1400f, 16f), ("ZabuzaBody", 500f, 12f), ("MinatoBody", 500f, 12f),
                ("SasukeMangekyouBody", 500f, 12f), ("SasukeShippudenBody", 500f, 12f), ("NarutoShippudenBody", 500f, 12f),
                ("NarutoSageBody", 500f, 12f), ("NarutoSixPathsBody", 500f, 12f) })
            {
                // These bodies get no model or ModelLocator, unlike the game's, so skins cannot be
                // chosen for them and nothing is animated.
                var body = new GameObject(name);
                var capsule = body.AddComponent<CapsuleCollider>();
                capsule.radius = 0.5f;
                capsule.height = 1.8f;
                var characterBody = body.AddComponent<CharacterBody>();
                characterBody.baseNameToken = name.ToUpperInvariant() + "_NAME";
                characterBody.baseMaxHealth = health;
                characterBody.levelMaxHealth = health * 0.3f;
                characterBody.baseDamage = damage;
                characterBody.levelDamage = damage * 0.2f;
                characterBody.isChampion = name == "BrotherHurtBody"; // Mithrix is a champion in the game's data
                body.AddComponent<TeamComponent>();
                body.AddComponent<HealthComponent>();
                body.AddComponent<InputBankTest>();
                body.AddComponent<SkillLocator>();
                body.AddComponent<KinematicCharacterController.KinematicCharacterMotor>().Capsule = capsule;
                body.AddComponent<CharacterMotor>();
                body.AddComponent<CharacterDirection>();
                var machine = body.AddComponent<EntityStateMachine>();
                machine.customName = "Body";
                machine.initialStateType = machine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.GenericCharacterMain));
                body.AddComponent<SetStateOnHurt>().targetStateMachine = machine;
                body.AddComponent<CharacterDeathBehavior>().deathStateMachine = machine;
                pack.bodyPrefabs.Add(body);

                var master = new GameObject(name.Replace("Body", "Master"));
                master.AddComponent<Inventory>();
                master.AddComponent<CharacterMaster>().bodyPrefab = body;
                master.AddComponent<RoR2.CharacterAI.BaseAI>();
                // The AI gets only a chase driver and a stand driver and no driver that uses a
                // skill, unlike the game's monster masters.
                var chase = master.AddComponent<RoR2.CharacterAI.AISkillDriver>();
                chase.customName = "Chase";
                chase.minDistance = 2f;
                var stop = master.AddComponent<RoR2.CharacterAI.AISkillDriver>();
                stop.customName = "Stand";
                stop.movementType = RoR2.CharacterAI.AISkillDriver.MovementType.Stop;
                pack.masterPrefabs.Add(master);
            }
            return pack;
        }

        private static void BuildCatalogs(List<ContentPack> packs)
        {
            BodyCatalog.Build(packs.SelectMany(p => p.bodyPrefabs));
            MasterCatalog.Build(packs.SelectMany(p => p.masterPrefabs));
            SurvivorCatalog.Build(packs.SelectMany(p => p.survivorDefs));
            EffectCatalog.Build(packs.SelectMany(p => p.effectDefs));
            EntityStateCatalog.Build(packs.SelectMany(p => p.entityStateTypes));
            SkillCatalog.Build(packs.SelectMany(p => p.skillDefs), packs.SelectMany(p => p.skillFamilies));
            UnlockableCatalog.Build(packs.SelectMany(p => p.unlockableDefs));
            NetworkSoundEventCatalog.Build(packs.SelectMany(p => p.networkSoundEventDefs));
            BuffCatalog.SetBuffDefs(packs.SelectMany(p => p.buffDefs).Concat(blankBuffs).ToArray());
            ItemCatalog.SetItemDefs(packs.SelectMany(p => p.itemDefs).ToArray());
            AchievementManager.Rediscover();
        }

        private static List<Type> FindPluginTypes()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetName().Name));
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            if (Directory.Exists(dir))
                foreach (var dll in Directory.GetFiles(dir, "*.dll"))
                {
                    string file = Path.GetFileNameWithoutExtension(dll);
                    if (loaded.Contains(file) || new[] { "System", "Microsoft", "xunit", "testhost", "NuGet", "Newtonsoft" }.Any(p => file.StartsWith(p))) continue;
                    try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); } catch (Exception) { }
                }
            var found = new List<Type>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] ts;
                try { ts = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
                foreach (var t in ts)
                    if (!t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null) found.Add(t);
            }
            return found.OrderBy(t => t.FullName).ToList();
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            World.OnStep += () =>
            {
                Player.Push();
                if (Player.master) LocalUserManager.GetFirstLocalUser().SetBody(Player.body);
            };
            World.OnReset += () => { Player.ReleaseAll(); Player.master = null; Player.networkUser = null; LocalUserManager.GetFirstLocalUser().SetBody(null); };
        }

        // Chooses a loadout variant (by GenericSkill.skillName, e.g. "Ogi" or "SasukeRinneganBodyPrimary") for the player's next
        // spawn of that body. Locked variants (unlockable not owned by the local user) are refused.
        public static bool ChooseSkill(string bodyName, string genericSkillName, int variantIndex)
        {
            var prefab = BodyCatalog.FindBodyPrefab(bodyName);
            var skill = prefab ? prefab.GetComponents<GenericSkill>().FirstOrDefault(s => s.skillName == genericSkillName) : null;
            if (!skill || !skill.skillFamily || variantIndex < 0 || variantIndex >= skill.skillFamily.variants.Length) return false;
            if (!LocalUserManager.GetFirstLocalUser().userProfile.HasUnlockable(skill.skillFamily.variants[variantIndex].unlockableDef)) return false;
            skillChoices[(bodyName, genericSkillName)] = variantIndex;
            return true;
        }

        // Chooses a skin for the player's next spawn of that body; locked skins are refused.
        public static bool ChooseSkin(string bodyName, int skinIndex)
        {
            var prefab = BodyCatalog.FindBodyPrefab(bodyName);
            var model = prefab ? prefab.GetComponent<ModelLocator>()?.modelTransform : null;
            var skins = model ? model.GetComponent<ModelSkinController>() : null;
            if (!skins || skinIndex < 0 || skinIndex >= skins.skins.Length) return false;
            if (!LocalUserManager.GetFirstLocalUser().userProfile.HasUnlockable(skins.skins[skinIndex].unlockableDef)) return false;
            skinChoices[bodyName] = skinIndex;
            return true;
        }

        // A run on the given difficulty coefficient (>= 3 counts as hard, as Monsoon): server on, Run and Stage created, run/stage
        // events raised, achievements installed for the local user.
        public static Run StartRun(float difficultyCoefficient = 1f)
        {
            LoadContent();
            if (Run.instance) EndRun(false);
            // A new run starts with none of the last run's masters or bodies.
            foreach (var master in CharacterMaster.readOnlyInstancesList.ToArray()) Object.DestroyImmediate(master.gameObject);
            foreach (var body in CharacterBody.readOnlyInstancesList.ToArray()) Object.DestroyImmediate(body.gameObject);
            // The server is switched on by the run itself because the host has no network session,
            // whereas in the game the server side comes from hosting the session.
            NetworkServer.active = true;
            var localUser = LocalUserManager.GetFirstLocalUser();
            var userObject = new GameObject("NetworkUser");
            var user = userObject.AddComponent<NetworkUser>();
            user.localUser = localUser;
            localUser.currentNetworkUser = user;
            Player.networkUser = user;
            Player.master = null;
            var rig = new GameObject("CameraRig").AddComponent<CameraRigController>();
            rig.viewer = user;

            var run = new GameObject("Run").AddComponent<Run>();
            run.difficultyCoefficient = difficultyCoefficient;
            run.selectedDifficulty = DifficultyCatalog.FindOrAdd(difficultyCoefficient);
            var stage = new GameObject("Stage").AddComponent<Stage>();
            AchievementManager.Install(localUser);
            Events.Log("run", $"start (difficulty coefficient {difficultyCoefficient})");
            run.Begin();
            stage.Begin();
            return run;
        }

        // Clears the current stage (stage-complete event, stageClearCount + 1) and begins a fresh one; live bodies stay.
        public static Stage NextStage()
        {
            var run = Run.instance;
            if (!run) return null;
            // No scene is loaded between stages here, unlike the game, which moves to a new scene
            // for each stage; only the Stage object is replaced.
            if (Stage.instance)
            {
                Stage.instance.Complete();
                Object.DestroyImmediate(Stage.instance.gameObject);
            }
            run.stageClearCount++;
            Events.Log("run", "stage " + (run.stageClearCount + 1));
            var stage = new GameObject("Stage").AddComponent<Stage>();
            stage.Begin();
            return stage;
        }

        // Ends the run: won = the main ending (the mastery achievement's win path), otherwise a loss.
        public static void EndRun(bool won)
        {
            var run = Run.instance;
            if (!run) return;
            run.BeginGameOver(won ? winEnding : lossEnding);
            AchievementManager.UninstallAll();
            if (Stage.instance) Object.DestroyImmediate(Stage.instance.gameObject);
            foreach (var rig in CameraRigController.readOnlyInstancesList.ToArray()) Object.DestroyImmediate(rig.gameObject);
            Object.DestroyImmediate(run.gameObject);
            NetworkServer.active = false;
        }

        // Spawns a master + body by master name or body name (the body's AI master unless player; the player's master is kept
        // for the run). The player's body is driven by Game.Player's inputs, gets the chosen loadout/skin and is the local user's body.
        public static CharacterBody Spawn(string bodyOrMasterName, Vector3 position, TeamIndex team, bool player)
        {
            LoadContent();
            if (!Run.instance) StartRun();
            var masterPrefab = MasterCatalog.FindMasterPrefab(bodyOrMasterName);
            var bodyPrefab = masterPrefab ? masterPrefab.GetComponent<CharacterMaster>()?.bodyPrefab : BodyCatalog.FindBodyPrefab(bodyOrMasterName);
            if (!bodyPrefab) { Events.Log("error", "Spawn: no body or master named " + bodyOrMasterName); return null; }
            if (!masterPrefab && !player)
                masterPrefab = MasterCatalog.allMasters.FirstOrDefault(m => m.GetComponent<CharacterMaster>()?.bodyPrefab == bodyPrefab);

            GameObject masterObject;
            // The game respawns the player's master of this run; what it holds (inventory, per-master state) stays.
            if (player && Player.master) masterObject = Player.master.gameObject;
            else if (masterPrefab && !player) masterObject = Object.Instantiate(masterPrefab);
            else
            {
                masterObject = new GameObject(player ? "PlayerMaster" : bodyPrefab.name + "Master");
                masterObject.AddComponent<Inventory>();
                masterObject.AddComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            }
            var master = masterObject.GetComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = team;
            if (player)
            {
                if (!masterObject.GetComponent<PlayerCharacterMasterController>()) masterObject.AddComponent<PlayerCharacterMasterController>();
                Player.master = master;
                if (Player.networkUser) Player.networkUser.master = master;
            }

            var body = master.SpawnBody(position, Quaternion.identity);
            if (!body) return null;
            // The position is where the body stands: its feet go there.
            body.transform.position += position - body.footPosition;
            var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (machine && !machine.HasPendingState() && body.preferredInitialStateType.stateType != null)
                machine.SetNextState(EntityStateCatalog.InstantiateState(body.preferredInitialStateType));

            if (player)
            {
                ApplyLoadout(body, bodyPrefab.name);
                foreach (var rig in CameraRigController.readOnlyInstancesList) rig.target = body.gameObject;
                var localUser = LocalUserManager.GetFirstLocalUser();
                localUser.SetBody(body);
            }
            return body;
        }

        private static void ApplyLoadout(CharacterBody body, string bodyName)
        {
            foreach (var skill in body.GetComponents<GenericSkill>())
                if (skill.skillFamily && skillChoices.TryGetValue((bodyName, skill.skillName), out int i) && i < skill.skillFamily.variants.Length)
                    skill.SetBaseSkill(skill.skillFamily.variants[i].skillDef);
            var model = body.GetComponent<ModelLocator>()?.modelTransform;
            var skins = model ? model.GetComponent<ModelSkinController>() : null;
            if (skins && skinChoices.TryGetValue(bodyName, out int s)) skins.pendingSkinIndex = s;
        }

        // Forgets the local user's achievements and unlocks and the loadout/skin choices (a fresh profile).
        public static void ResetProfile()
        {
            LocalUserManager.GetFirstLocalUser().userProfile = new UserProfile();
            skillChoices.Clear();
            skinChoices.Clear();
        }
    }
}
