/*
 * Builds a boss character out of a survivor's body prefab at load time: it clones and strips the
 * body, gives it boss stats, states and components, makes an AI master for it, and hooks stat,
 * damage, language and console systems. Three hidden buffs carry his phase and condition. The
 * Susanoo buff feeds the armour and damage hook, the gem bonus in RgBossGuard and the look in
 * RinneganBossLook. RgBossGuard filters every incoming server hit by the wrapped and down buffs
 * and counts damage on the gem hurt box to call the brain's Stagger. RinneganBossLook adds the
 * Susanoo hurt boxes to the prefab once, then at run time switches the Susanoo's parts, the model
 * scale and those hurt boxes with the buff, or for a short timed window set by ShowNow.
 */
using EntityStates;
using KizunaMod;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using static SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo.PerfectContent;
using CharacterAI = RoR2.CharacterAI;
using Component = UnityEngine.Component;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    /// <summary>
    /// Sasuke with the Rinnegan as a boss: his body, his master, his buffs, his states and his lab console commands.
    /// </summary>


    public static class RinneganBoss
    {
        /// <summary>
        /// Used as the clone's prefab name in CreateBody; MASTER names the master built in
        /// CreateMaster.
        /// </summary>
        public const string BODY = "QuaneniaSasukeRinneganBossBody";
        public const string MASTER = "QuaneniaSasukeRinneganBossMaster";
        /// <summary>
        /// Prefix for his language keys: NAME, SUBTITLE and SUSANOO_SUBTITLE are appended to it
        /// both in AddTokens and on the body and rival components.
        /// </summary>
        internal const string TOKEN = "QUANENIA_SASUKERINNEGAN_BOSS_";

        /// <summary>His body.</summary>
        public static GameObject bodyPrefab;

        /// <summary>His master.</summary>
        public static GameObject masterPrefab;

        /// <summary>The Susanoo is out: armour and damage on him.</summary>
        public static BuffDef susanooBuff;
        /// <summary>
        /// The Unity null checks make this return false, instead of throwing, when it is called
        /// before Init has created the buff.
        /// </summary>
        public static bool IsSusanoo(CharacterBody body) => body && susanooBuff && body.HasBuff(susanooBuff);

        /// <summary>Wrapped: no damage reaches him.</summary>
        public static BuffDef wrappedBuff;

        /// <summary>Down: everything lands harder on him.</summary>
        public static BuffDef downBuff;

        /// <summary>
        /// Stays None until RoR2Application.onLoad fills it from the body catalog; until then
        /// IsBoss returns false for every body.
        /// </summary>
        private static BodyIndex bodyIndex = BodyIndex.None;

        /// <summary>Sets him up, with this mod's bundle for his effects.</summary>
        public static void Init(GameObject sasukeBodyPrefab, AssetBundle bundle)
        {
            // Each buff is made hidden by Hidden, so none shows on the buff bar; they are state
            // flags that other code reads with HasBuff.
            susanooBuff = Hidden("SasukeRinneganBossSusanoo", PerfectSusanoo.PerfectContent.violet);
            wrappedBuff = Hidden("SasukeRinneganBossWrapped", new Color(0.30f, 0.20f, 0.45f));
            downBuff = Hidden("SasukeRinneganBossDown", new Color(0.50f, 0.45f, 0.60f));

            // CreateMaster builds the master around bodyPrefab, so it must follow CreateBody, and
            // the rival registration at the end needs masterPrefab, so it stays last.
            AddTokens();
            RgStrike.Init();
            RgVfx.Init(bundle);
            RinneganItems.Init(bundle);
            RgRock.CreatePrefabs();
            CreateBody(sasukeBodyPrefab);
            CreateMaster();
            AddStates();

            // Each call to Init adds these handlers again, so one call gives one subscription of
            // each.
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;

            // The body catalog is filled during load, so the index can only be looked up from an
            // onLoad handler.
            RoR2Application.onLoad += () => bodyIndex = BodyCatalog.FindBodyIndex(bodyPrefab);
            RoR2Application.onLoad += RegisterCommands;
            // a new stage takes his rocks
            Stage.onServerStageBegin += stage => RgRock.ClearAll();

            KizunaRivals.Register("SixPaths", false, masterPrefab);
        }

        private static BuffDef Hidden(string name, Color color)
        {
            BuffDef b = Modules.Content.CreateAndAddBuff(name, null, color,
                false, false);
            b.isHidden = true;
            return b;
        }

        /// <summary>Whether this body is his.</summary>
        public static bool IsBoss(CharacterBody body)
        {
            // The None check keeps a body whose own index is also None from matching while
            // bodyIndex is still None before load.
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == bodyIndex;
        }

        /// <summary>Put a buff on the body or take it off, only on the server.</summary>
        internal static void Set(CharacterBody body, BuffDef buff, bool on)
        {
            // On a client this does nothing. A buff is added only when absent, so repeated Set(on)
            // calls leave a single stack.
            if (!NetworkServer.active || !buff || !body) return;
            if (on && !body.HasBuff(buff))
            {
                body.AddBuff(buff);
            }
            else if (!on && body.HasBuff(buff))
            {
                body.RemoveBuff(buff);
            }
            // Runs even when the buff was already in the wanted state, forcing a stat
            // recalculation so OnGetStatCoefficients sees the current Susanoo buff.
            body.MarkAllStatsDirty();
        }

        /// <summary>
        /// His body: the Sasuke clone without the survivor's controllers and skills, bigger, with boss stats and flags,
        /// his own states, the Susanoo's hurt boxes and his components.
        /// </summary>
        private static void CreateBody(GameObject sasukeBodyPrefab)
        {
            // The clone carries every component of the survivor's body; the steps below remove or
            // override what the boss must not share.
            bodyPrefab = PrefabAPI.InstantiateClone(sasukeBodyPrefab, BODY);

            // nothing of the survivor's controllers follows him into his own battle
            foreach (Type t in new[]
            { typeof(Forms.FormController), typeof(Ogi.OgiController),
                      typeof(Components.SasukeVoice), typeof(Components.SusanooPresence) })
            {
                // DestroyImmediate removes the component at once, so the prefab no longer holds it
                // when it is cloned later; Destroy would wait until the end of the frame.
                Component c = bodyPrefab.GetComponent(t);
                if (c) UnityEngine.Object.DestroyImmediate(c);
            }

            // none of the survivor's skills
            Modules.Skills.ClearGenericSkills(bodyPrefab);
            // The AI drivers in CreateMaster use SkillSlot.None, so nothing presses these cleared
            // slots; his attacks are entity states instead.
            SkillLocator skills = bodyPrefab.GetComponent<SkillLocator>();
            skills.passiveSkill.enabled = false;
            skills.primary = skills.secondary = skills.utility = skills.special = null;

            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = TOKEN + "NAME";
            body.subtitleNameToken = TOKEN + "SUBTITLE";
            body.baseMaxHealth = RinneganBossValues.maxHealth;
            body.levelMaxHealth = RinneganBossValues.levelHealth;
            // Regen, armour, regen growth and move speed growth are all zero per level, so only
            // health and damage grow as he levels.
            body.baseRegen = 0f;
            body.levelRegen = 0f;
            body.baseArmor = RinneganBossValues.armor;
            body.levelArmor = 0f;
            body.baseDamage = RinneganBossValues.damage;
            body.levelDamage = RinneganBossValues.levelDamage;
            body.baseMoveSpeed = RinneganBossValues.moveSpeed;
            body.levelMoveSpeed = 0f;
            body.baseJumpCount = 1;
            body.isChampion = true;
            // The Golem hull has him path as a large body.
            body.hullClassification = HullClassification.Golem;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage
                | CharacterBody.BodyFlags.SprintAnyDirection;
            body.preferredPodPrefab = null;
            // Set on the body and on the Body state machine alike, so both start him in the
            // entrance state.
            body.preferredInitialStateType = new SerializableEntityStateType(typeof(RgBossEntrance));

            // bigger than the man
            ModelLocator model = bodyPrefab.GetComponent<ModelLocator>();
            // Child positions scale with the model, so with a scale of 2 a child at local height 1
            // moves to height 2 and stays where it sits on the bigger model.
            if (model && model.modelTransform) model.modelTransform.localScale *= RinneganBossValues.scale;
            foreach (Transform child in bodyPrefab.transform)
            {
                child.localPosition *= RinneganBossValues.scale;
            }
            KinematicCharacterController.KinematicCharacterMotor motor = bodyPrefab.GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            // The capsule's radius, height and offset grow by the same factor, so his collision
            // fits the enlarged model.
            if (motor && motor.Capsule) motor.SetCapsuleDimensions(motor.CurrentCapsuleRadius * RinneganBossValues.scale, motor.CurrentCapsuleHeight * RinneganBossValues.scale, motor.CurrentCapsuleYOffset * RinneganBossValues.scale);
            CharacterMotor charMotor = bodyPrefab.GetComponent<CharacterMotor>();
            if (charMotor) charMotor.mass = RinneganBossValues.mass;

            // Without these, ordinary hits could break his states with hit stun, stun or freeze.
            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt)
            {
                hurt.canBeHitStunned = false;
                hurt.canBeStunned = false;
                hurt.canBeFrozen = false;
            }

            // The cloned body must have a state machine named Body; without one the next line
            // throws.
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(bodyPrefab, "Body");
            machine.initialStateType = new SerializableEntityStateType(typeof(RgBossEntrance));
            machine.mainStateType = new SerializableEntityStateType(typeof(RgBossMain));
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(RgBossDeath));

            // Runs on the prefab before RinneganBossLook is added, so every instance is cloned
            // with the Susanoo hurt boxes already in its group.
            RinneganBossLook.AddHurtBoxes(bodyPrefab);
            // Phase two keeps his name token but switches to the Perfect Susanoo subtitle and its
            // own health figure; RgBossChange is the state used for the switch.
            KizunaRivalBoss rival = bodyPrefab.AddComponent<KizunaRivalBoss>();
            rival.transitionState = new SerializableEntityStateType(typeof(RgBossChange));
            rival.phaseTwoNameToken = TOKEN + "NAME";
            rival.phaseTwoSubtitleToken = TOKEN + "SUSANOO_SUBTITLE";
            rival.phaseTwoHealth = RinneganBossValues.susanooHealth;
            rival.longestChange = 16f;

            // When an instance is created every component exists before any Awake runs, so
            // RgBossGuard.Awake finds the rival, look and brain whatever order they are added in.
            bodyPrefab.AddComponent<RgBossGuard>();
            bodyPrefab.AddComponent<RinneganBossBrain>();
            bodyPrefab.AddComponent<RinneganBossLook>();
            // Added only if the clone lacks one, so Rewards.Start always has a DeathRewards to
            // fill.
            if (!bodyPrefab.GetComponent<DeathRewards>()) bodyPrefab.AddComponent<DeathRewards>();
            bodyPrefab.AddComponent<Rewards>();

            Modules.Content.AddCharacterBodyPrefab(bodyPrefab);
        }

        /// <summary>
        /// The rewards for his death: gold and experience that grow with the run's difficulty, and his item drop table.
        /// </summary>
        private class Rewards : MonoBehaviour
        {
            private const float cost = 1000f;
            private const float share = 0.20f;
            /// <summary>
            /// Runs on the server only. Pay is 200 times the run's compensated difficulty, floored
            /// at 1 and truncated to a whole number: a coefficient of 2.5 gives 500 gold and 500
            /// experience, and 1.234 gives 246.8, cast to 246.
            /// </summary>
            private void Start()
            {
                DeathRewards death = GetComponent<DeathRewards>();
                if (!NetworkServer.active || !death || !Run.instance) return;
                uint pay = (uint)Mathf.Max(1f, 200f * Run.instance.compensatedDifficultyCoefficient);
                death.goldReward = pay;
                death.expReward = pay;
                death.bossDropTable = RinneganItems.dropTable;
            }
        }

        /// <summary>One master: he holds still up close and chases from anywhere else.</summary>
        private static void CreateMaster()
        {
            // The two drivers are added in order. BaseAI picks the first one whose conditions
            // match, so within 7 units Hold Close wins and he stops facing the enemy; farther
            // away, Chase does.
            masterPrefab = Modules.Prefabs.CreateBlankMasterPrefab(bodyPrefab, MASTER);
            CharacterAI.BaseAI ai = masterPrefab.GetComponent<CharacterAI.BaseAI>();
            ai.aimVectorDampTime = 0.10f;
            ai.aimVectorMaxSpeed = 360f;
            ai.fullVision = true;
            ai.neverRetaliateFriendlies = true;

            CharacterAI.AISkillDriver approach = masterPrefab.AddComponent<CharacterAI.AISkillDriver>();
            approach.customName = "Hold Close";
            approach.skillSlot = SkillSlot.None;
            approach.requireSkillReady = false;
            approach.minDistance = 0f;
            approach.maxDistance = 7f;
            approach.moveTargetType = CharacterAI.AISkillDriver.TargetType.CurrentEnemy;
            approach.movementType = CharacterAI.AISkillDriver.MovementType.Stop;
            approach.aimType = CharacterAI.AISkillDriver.AimType.AtMoveTarget;
            approach.moveInputScale = 1f;

            CharacterAI.AISkillDriver chase = masterPrefab.AddComponent<CharacterAI.AISkillDriver>();
            chase.customName = "Chase";
            chase.skillSlot = SkillSlot.None;
            chase.requireSkillReady = false;
            chase.minDistance = 0f;
            chase.maxDistance = Mathf.Infinity;
            chase.moveTargetType = CharacterAI.AISkillDriver.TargetType.CurrentEnemy;
            // With fullVision on and no line of sight needed, he keeps chasing a target hidden
            // behind walls.
            chase.activationRequiresTargetLoS = false;
            chase.movementType = CharacterAI.AISkillDriver.MovementType.ChaseMoveTarget;
            chase.aimType = CharacterAI.AISkillDriver.AimType.AtMoveTarget;
            chase.moveInputScale = 1f;
        }

        private static void AddStates()
        {
            // Every state the body can enter must be registered as content, including the
            // entrance, main and death states set in CreateBody.
            foreach (Type t in new[]
            {
                typeof(RgBossMain), typeof(RgBossEntrance), typeof(RgBossCombo), typeof(RgBossBlink),
                typeof(RgBossRest), typeof(RgBossDeath), typeof(RgBossChange),
                typeof(RgBossRocks), typeof(RgBossChidori), typeof(RgBossSwap), typeof(RgBossArms), typeof(RgBossIndra),
                typeof(RgSusSlash), typeof(RgSusLow), typeof(RgSusWave), typeof(RgSusRush),
                typeof(RgSusGreat), typeof(RgSusChidori), typeof(RgSusMeteors), typeof(RgSusWings), typeof(RgSusTake), typeof(RgSusKneel), typeof(RgSusStagger)
            })
            {
                Modules.Content.AddEntityState(t);
            }
        }

        /// <summary>
        /// Only his body with the Susanoo buff gets these; both values add to what other hooks
        /// already gave, so the damage bonus adds to the multiplier on top of 1 rather than
        /// replacing it.
        /// </summary>
        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // with the Susanoo out: his own armour on top
            if (!IsBoss(sender) || !IsSusanoo(sender)) return;
            args.armorAdd += RinneganBossValues.susanooArmor;
            args.damageMultAdd += RinneganBossValues.susanooDamage;
        }

        /// <summary>
        /// Runs on the server after damage has been applied, so the brain receives the damage
        /// actually dealt and who dealt it.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            if (report == null || !IsBoss(report.victimBody)) return;
            RinneganBossBrain brain = report.victimBody.GetComponent<RinneganBossBrain>();
            if (brain) brain.Hurted(report.attackerBody, report.damageDealt);
        }

        /// <summary>
        /// English is the default; the two Spanish locales share the name and subtitle and
        /// translate only the Susanoo subtitle.
        /// </summary>
        private static void AddTokens()
        {
            Modules.Language.Add(TOKEN + "NAME", "Sasuke Uchiha");
            Modules.Language.Add(TOKEN + "SUBTITLE", "Rinnegan");
            Modules.Language.Add(TOKEN + "SUSANOO_SUBTITLE", "Perfect Susanoo");

            foreach (string lang in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add(TOKEN + "NAME", "Sasuke Uchiha", lang);
                Modules.Language.Add(TOKEN + "SUBTITLE", "Rinnegan", lang);
                Modules.Language.Add(TOKEN + "SUSANOO_SUBTITLE", "Susanoo perfecto", lang);
            }
        }

        /// <summary>
        /// Register the rgboss_* console commands in the game console's command catalog by reflection, the way
        /// the base game adds its own. Runs once, after loading.
        /// </summary>
        private static void RegisterCommands()
        {
            // Any failure below, from reflection or from creating a delegate, is caught and
            // logged, so loading goes on without the commands.
            try
            {
                RoR2.Console host = RoR2.Console.instance;
                System.Reflection.FieldInfo field = typeof(RoR2.Console).GetField("concommandCatalog",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                Type commandType = typeof(RoR2.Console).GetNestedType("ConCommand",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                // A Unity null check, so a destroyed console counts as missing.
                System.Collections.IDictionary catalog = host && field != null ? field.GetValue(host) as System.Collections.IDictionary : null;
                if (catalog == null || commandType == null)
                {
                    Log.Warning("the Rinnegan rival: no console catalog to put his lab commands in");
                    return;
                }
                int added = 0;
                // Only this class's static methods are scanned; those carrying a ConCommand
                // attribute, the three rgboss_ commands below, become entries.
                foreach (MethodInfo m in typeof(RinneganBoss).GetMethods(
                             System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    ConCommandAttribute attr = (ConCommandAttribute)Attribute.GetCustomAttribute(m, typeof(ConCommandAttribute));
                    // Names are stored lowercased. A name already in the catalog is skipped, so an
                    // existing command is never overwritten.
                    if (attr == null || catalog.Contains(attr.commandName.ToLowerInvariant())) continue;
                    // A field the nested type lacks is skipped by the null-conditional call. The
                    // delegate needs a static method taking ConCommandArgs and returning void; any
                    // other signature throws and lands in the catch.
                    object entry = Activator.CreateInstance(commandType);
                    commandType.GetField("flags")?.SetValue(entry, attr.flags);
                    commandType.GetField("helpText")?.SetValue(entry, attr.helpText);
                    commandType.GetField("action")?.SetValue(entry, Delegate.CreateDelegate(typeof(RoR2.Console.ConCommandDelegate), m));
                    catalog[attr.commandName.ToLowerInvariant()] = entry;
                    added++;
                }
                Log.Info($"the Rinnegan rival: {added} lab commands in the console");
            }
            catch (Exception e)
            {
                Log.Warning("the Rinnegan rival: his lab commands: " + e.Message);
            }
        }

        [ConCommand(commandName = "rgboss_pattern", flags = ConVarFlags.ExecuteOnServer, helpText = "Rinnegan boss dev: rgboss_pattern <Rocks|Chidori|Swap|Arms|Indra|Low|Wave|Rush|Great|SusChidori|Meteors|Wings|Take> = the rival's next pattern")]
        private static void CCPattern(ConCommandArgs args)
        {
            // Parsing ignores case, so "rgboss_pattern wave" selects Wave. With no argument or an
            // unknown name, it prints every pattern name and changes nothing.
            if (args.Count == 0 || !Enum.TryParse(args[0], true, out RinneganBossBrain.Pattern pattern))
            {
                UnityEngine.Debug.Log("[SasukeRinnegan] rgboss_pattern <" + string.Join("|", Enum.GetNames(typeof(RinneganBossBrain.Pattern))) + ">");
                return;
            }
            // A static field, read by the brain, so it applies to whichever instance of him picks
            // a pattern next.
            RinneganBossBrain.forced = pattern;
            UnityEngine.Debug.Log("[SasukeRinnegan] the rival's next pattern: " + pattern);
        }

        [ConCommand(commandName = "rgboss_gem", flags = ConVarFlags.ExecuteOnServer, helpText = "Rinnegan boss dev: rgboss_gem [share] = a blow on the Perfect Susanoo's gem from the first player, that share of its bar (0.04 by default)")]
        private static void CCGem(ConCommandArgs args)
        {
            // The hit is fullHealth times share before RgBossGuard changes it: with 10000 health
            // and a share of 0.04 it is 400, raised to 600 on the gem while the Susanoo buff is
            // up.
            float share = args.Count > 0 ? args.GetArgFloat(0) : RinneganBossValues.gemShare;
            CharacterBody player = PlayerCharacterMasterController.instances.Count > 0
                                   && PlayerCharacterMasterController.instances[0].master
                ? PlayerCharacterMasterController.instances[0].master.GetBody()
                : null;
            // Every living instance of him with a gem is hit once; an instance without the look
            // component or the gem is skipped.
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!IsBoss(body)) continue;
                RinneganBossLook look = body.GetComponent<RinneganBossLook>();
                HurtBox gem = look ? look.Gem : null;
                if (!gem || !body.healthComponent) continue;
                body.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = player ? player.gameObject : null,
                    damage = body.healthComponent.fullHealth * share,
                    position = gem.transform.position,
                    procCoefficient = 1f,
                    inflictedHurtbox = gem,
                    damageType = DamageType.Generic,
                    damageColorIndex = DamageColorIndex.Default
                });
                UnityEngine.Debug.Log("[SasukeRinnegan] a blow on the gem: " + share);
            }
        }

        /// <summary>
        /// With no flags it runs where it is typed and lists only the rocks that this game instance
        /// knows of.
        /// </summary>
        [ConCommand(commandName = "rgboss_rocks", flags = ConVarFlags.None, helpText = "Rinnegan boss dev: rgboss_rocks = his rocks now (cover and islets) and where")]
        private static void CCRocks(ConCommandArgs args)
        {
            foreach (RgRock r in RgRock.All)
            {
                UnityEngine.Debug.Log($"[SasukeRinnegan] {(r.isle ? "islet" : "rock")} at {r.transform.position:0.0}");
            }
            UnityEngine.Debug.Log("[SasukeRinnegan] rocks: " + RgRock.All.Count);
        }
    }


    /// <summary>
    /// What he takes: nothing while wrapped, more while down, and with the Susanoo out more on his gem, where every
    /// share of his bar dealt to the gem staggers him.
    /// </summary>


    public class RgBossGuard : MonoBehaviour, IOnIncomingDamageServerReceiver
    {
        private CharacterBody body;
        private KizunaRivalBoss rival;
        private RinneganBossLook look;
        private RinneganBossBrain brain;
        /// <summary>
        /// Gem damage carried over between hits; the part left over after a stagger counts toward
        /// the next one.
        /// </summary>
        private float gemTally;


        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            rival = GetComponent<KizunaRivalBoss>();
            look = GetComponent<RinneganBossLook>();
            brain = GetComponent<RinneganBossBrain>();
        }

        /// <summary>
        /// Server-side only; outside the down buff the boost goes back to 1.
        /// </summary>
        private void FixedUpdate()
        {
            // the pace hurries while he is down
            if (NetworkServer.active && rival)
                rival.paceBoost = body && RinneganBoss.downBuff && body.HasBuff(RinneganBoss.downBuff) ? 2.5f : 1f;
        }

        /// <summary>
        /// The wrapped check comes first, so a rejected hit gets no multiplier and adds nothing to
        /// the gem tally. The down bonus is applied before the gem bonus, so a gem hit while down
        /// is worth 1.3 × 1.5 = 1.95 times, e.g. 100 becomes 195.
        /// </summary>
        public void OnIncomingDamageServer(DamageInfo info)
        {
            if (info == null || info.rejected || !body) return;
            if (RinneganBoss.wrappedBuff && body.HasBuff(RinneganBoss.wrappedBuff))
            {
                info.rejected = true;
                return;
            }
            if (RinneganBoss.downBuff && body.HasBuff(RinneganBoss.downBuff)) info.damage *= 1.3f;
            if (look && look.Gem && info.inflictedHurtbox == look.Gem && RinneganBoss.IsSusanoo(body))
            {
                // his weak point while the Susanoo is up
                info.damage *= 1.5f;
                info.damageColorIndex = DamageColorIndex.WeakPoint;
                HealthComponent health = body.healthComponent;
                gemTally += info.damage;
                // The stagger bar is fullHealth times gemShare, or 1000 times gemShare without a
                // health component, floored at 1. With 50000 health and a share of 0.04 the bar is
                // 2000: hits of 1500 and 1500 make 3000, which staggers and leaves 1000.
                float bar = Mathf.Max(1f, (health ? health.fullHealth : 1000f) * RinneganBossValues.gemShare);
                if (gemTally >= bar)
                {
                    // Only one bar is taken per hit, so a tally over two bars staggers once now
                    // and again on the next gem hit.
                    gemTally -= bar;
                    if (brain) brain.Stagger();
                }
            }
        }

    }

    /// <summary>
    /// How he looks: the Susanoo shows while he carries it, its parts on, the model bigger and its hurt boxes on.
    /// Three hurt boxes belong to the Susanoo: the gem on his chest, the bullseye on the Susanoo's chest and one
    /// around the hips.
    /// </summary>


    public class RinneganBossLook : MonoBehaviour
    {
        /// <summary>
        /// Length in seconds of the window that ShowNow opens.
        /// </summary>
        private const float headStart = 1.5f;
        internal const string gemName = "RgSusanooGemHurtBox";
        internal const string bodyName = "RgSusanooBodyHurtBox";

        /// <summary>
        /// Found by name in Start, and compared by RgBossGuard against the hurt box of each hit.
        /// </summary>
        public HurtBox Gem { get; private set; }

        private CharacterBody body;
        private Transform model;
        /// <summary>
        /// Appends to the group's existing hurt boxes: the gem on the Chest child, a bullseye box
        /// on the SusanooChest child and a box at the hips. A missing child point skips its box
        /// without error.
        /// </summary>
        internal static void AddHurtBoxes(GameObject bodyPrefab)
        {
            ModelLocator model = bodyPrefab.GetComponent<ModelLocator>();
            Transform modelTransform = model ? model.modelTransform : null;
            HurtBoxGroup group = modelTransform ? modelTransform.GetComponent<HurtBoxGroup>() : null;
            HealthComponent health = bodyPrefab.GetComponent<HealthComponent>();
            ChildLocator locator = modelTransform ? modelTransform.GetComponent<ChildLocator>() : null;
            if (!group || !health || !modelTransform || !locator)
            {
                Log.Error("the Rinnegan rival: no hurtbox group on his model, the Perfect Susanoo has no hurtboxes of its own");
                return;
            }
            List<HurtBox> boxes = new List<HurtBox>(group.hurtBoxes ?? new HurtBox[0]);
            Transform gemSpot = locator.FindChild("Chest");
            Transform bossSpot = locator.FindChild("SusanooChest");
            if (gemSpot) boxes.Add(Box(gemSpot, gemName, RinneganBossValues.gemRadius, false, health, group));
            if (bossSpot) boxes.Add(Box(bossSpot, bodyName, 10f, true, health, group));
            // his shape from the waist down
            Transform hips = new GameObject("RgSusanooHips").transform;
            hips.SetParent(modelTransform, false);
            // Dividing by the model's lossy y scale turns a world height into the local offset for
            // a child of the model.
            hips.localPosition = Vector3.up * (4.09090909f / Mathf.Max(0.0001f, modelTransform.lossyScale.y));
            boxes.Add(Box(hips, bodyName, 9f, false, health, group));
            // After appending, indexInGroup is renumbered to match each box's position in the new
            // array.
            for (int i = 0; i < boxes.Count; i++) boxes[i].indexInGroup = (short)i;
            group.hurtBoxes = boxes.ToArray();
            Log.Info("the Rinnegan rival: the Perfect Susanoo's hurtboxes, gem " + (gemSpot ? "yes" : "no") + ", chest " + (bossSpot ? "yes" : "no"));
        }

        private static HurtBox Box(Transform parent, string name, float worldRadius, bool bullseye,
            HealthComponent health, HurtBoxGroup group)
        {
            GameObject box = new GameObject(name);
            box.transform.SetParent(parent, false);
            box.layer = LayerIndex.entityPrecise.intVal;
            SphereCollider collider = box.AddComponent<SphereCollider>();
            // The radius is divided by susanooScale and by the parent's lossy x scale, so it
            // reaches worldRadius once the model is enlarged: a radius of 10 with a scale of 2 and
            // a parent at scale 1 is 5 locally, and 10 once shown.
            collider.radius = worldRadius / RinneganBossValues.susanooScale / Mathf.Max(0.0001f, Mathf.Abs(parent.lossyScale.x));
            // The box and its collider start off; only EnableHurtBoxes turns them on while the
            // Susanoo shows.
            collider.enabled = false;
            HurtBox hurtBox = box.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = bullseye;
            // Only the gem is a sniper target; the two body boxes share one name, so
            // EnableHurtBoxes finds them together.
            hurtBox.isSniperTarget = name == gemName;
            hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
            hurtBox.enabled = false;
            return hurtBox;
        }

        /// <summary>Turn the Susanoo's hurt boxes and their colliders on or off.</summary>
        private void EnableHurtBoxes(bool on)
        {
            // Includes inactive children and picks the Susanoo's boxes by name, so the body's own
            // hurt boxes are never switched off.
            foreach (HurtBox box in model.GetComponentsInChildren<HurtBox>(true))
            {
                if (box.name != gemName && box.name != bodyName) continue;
                box.enabled = on;
                Collider collider = box.GetComponent<Collider>();
                if (collider) collider.enabled = on;
            }
        }
        /// <summary>
        /// Ends of the ShowNow windows in Time.time; -1 means no window is open.
        /// </summary>
        private float showUntil = -1f;
        private float hideUntil = -1f;

        private UnityEngine.Animator animator;
        private Vector3 modelScale;
        private bool shown;

        /// <summary>Machinery only: show the Perfect Susanoo now, or take it back down now.</summary>
        public static void ShowNow(GameObject bodyObject, bool on)
        {
            RinneganBossLook look = bodyObject ? bodyObject.GetComponent<RinneganBossLook>() : null;
            if (!look) return;
            if (on)
            {
                look.showUntil = Time.time + headStart;
                look.hideUntil = -1f;
            }
            else
            {
                look.hideUntil = Time.time + headStart;
                look.showUntil = -1f;
            }
            look.Refresh();
        }

        /// <summary>Whether he is showing the Perfect Susanoo.</summary>
        public static bool Shown(GameObject bodyObject)
        {
            RinneganBossLook look = bodyObject ? bodyObject.GetComponent<RinneganBossLook>() : null;
            return look && look.shown;
        }

        /// <summary>
        /// The scale read here is the base that Show multiplies from, so showing repeatedly never
        /// compounds the growth.
        /// </summary>
        private void Start()
        {
            body = GetComponent<CharacterBody>();
            model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!model) return;
            animator = model.GetComponent<Animator>();
            modelScale = model.localScale;
            foreach (HurtBox box in model.GetComponentsInChildren<HurtBox>(true))
            {
                if (box.name == gemName) Gem = box;
            }
        }

        /// <summary>
        /// Runs every frame on every copy, server or client, so each one follows the buff as it is
        /// synced.
        /// </summary>
        private void Update()
        {
            Refresh();
            if (animator) animator.SetFloat("Susanoo", shown ? 1f : 0f);
        }

        /// <summary>
        /// While the buff is on, only a hide window can hold the Susanoo down; while it is off,
        /// only a show window can hold it up. With ShowNow(true) at 10 s and no buff it shows until
        /// 11.5 s, then drops unless the buff has arrived.
        /// </summary>
        private void Refresh()
        {
            if (!body || !model) return;
            bool want = RinneganBoss.IsSusanoo(body);
            // Clearing the opposite window lets the buff take over: once the buff arrives a show
            // window is no longer needed, and once it leaves a hide window has nothing to hold
            // down.
            if (want) showUntil = -1f;
            else hideUntil = -1f;
            bool on = (want || Time.time < showUntil) && !(Time.time < hideUntil);
            if (on != shown) Show(on);
        }

        /// <summary>
        /// Each part named in the Susanoo's renderer list is toggled, the model is set from the
        /// stored base scale and the hurt boxes follow.
        /// </summary>
        private void Show(bool on)
        {
            shown = on;
            // the Susanoo's parts, while he carries it
            ChildLocator locator = model.GetComponent<ChildLocator>();
            if (locator)
            {
                foreach (string name in PerfectSusanoo.PerfectContent.renderers)
                {
                    Transform part = locator.FindChild(name);
                    if (part) part.gameObject.SetActive(on);
                }
            }
            model.localScale = on ? modelScale * RinneganBossValues.susanooScale : modelScale;
            EnableHurtBoxes(on);
            // The impact effect is spawned locally, not sent over the network; since each copy
            // runs Show itself, each plays its own.
            if (on && SasukeAssets.susanooImpactEffect)
            {
                EffectManager.SpawnEffect(SasukeAssets.susanooImpactEffect,
                    new EffectData { origin = body.corePosition, scale = 8f }, false);
            }
        }
    }
}
