// Stand-in for the game's character body, master and team types: stats, buffs, items, ownership.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using R2API;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2, Lunar = 3, Void = 4, Count = 5 }
    public enum HullClassification { Human, Golem, BeetleQueen, Count }

    public partial class CharacterBody : NetworkBehaviour
    {
        [Flags] public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1, ImmuneToExecutes = 16, SprintAnyDirection = 32 }

        public class ItemBehavior : MonoBehaviour { public CharacterBody body; public int stack; }

        static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instances);

        public string baseNameToken = "";
        public string subtitleNameToken = "";
        public BodyIndex bodyIndex = BodyIndex.None;
        public BodyFlags bodyFlags;
        public HullClassification hullClassification;
        public GameObject preferredPodPrefab;
        public SerializableEntityStateType preferredInitialStateType;
        public bool isChampion;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public GameObject _defaultCrosshairPrefab;
        public Transform aimOriginTransform;
        public static event Action<CharacterBody> onBodyStartGlobal;

        public float baseMaxHealth = 100f, levelMaxHealth = 30f;
        public float baseRegen = 1f, levelRegen = 0.2f;
        public float baseArmor, levelArmor;
        public float baseDamage = 12f, levelDamage = 2.4f;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;
        public float baseMoveSpeed = 7f, levelMoveSpeed;
        public float baseAcceleration = 80f;
        public float baseJumpPower = 15f;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public float level = 1f;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public bool isSprinting { get; set; }
        public float radius { get; private set; } = 0.5f;
        public float bestFitRadius => radius;

        HealthComponent _health; CharacterMotor _motor; CharacterDirection _direction; InputBankTest _input;
        TeamComponent _team; SkillLocator _skills; ModelLocator _model; Rigidbody _rigidbody;
        T Cached<T>(ref T field) where T : Component { if (!field || field.gameObject != gameObject) field = GetComponent<T>(); return field; }
        public HealthComponent healthComponent => Cached(ref _health);
        public CharacterMotor characterMotor => Cached(ref _motor);
        public CharacterDirection characterDirection => Cached(ref _direction);
        public InputBankTest inputBank => Cached(ref _input);
        public TeamComponent teamComponent => Cached(ref _team);
        public SkillLocator skillLocator => Cached(ref _skills);
        public ModelLocator modelLocator => Cached(ref _model);
        public Rigidbody rigidbody => Cached(ref _rigidbody);
        public HurtBoxGroup hurtBoxGroup { get; private set; }
        HurtBox _mainHurtBox;
        public HurtBox mainHurtBox { get { if (!_mainHurtBox) FindHurtBoxes(); return _mainHurtBox; } }
        public CharacterMaster master { get; internal set; }
        public Inventory inventory => master ? master.inventory : GetComponent<Inventory>();
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        public bool isBoss => master && master.isBoss;
        public bool isElite { get { foreach (var kv in buffs) if (kv.Key && kv.Key.eliteDef && kv.Value > 0) return true; return false; } }
        /// <summary>
        /// This stub always reports effective authority, unlike the game, where the value depends
        /// on whether the local side has network authority over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;

        public Vector3 footPosition => transform.position + Vector3.down * FootOffset();
        public Vector3 corePosition => transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : transform.position + Vector3.up * Mathf.Max(0f, FootOffset() * 0.5f);

        float aimTimer;
        public bool shouldAim => aimTimer > 0f;
        public void SetAimTimer(float duration) => aimTimer = duration;

        readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        struct TimedBuff { public BuffDef def; public float timer; }
        readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        bool statsDirty = true;

        internal float FootOffset()
        {
            var motor = characterMotor ? characterMotor : GetComponent<CharacterMotor>();
            var capsule = motor ? motor.capsuleCollider : null;
            if (!capsule) return 0f;
            float sy = Mathf.Abs(capsule.transform.lossyScale.y);
            return capsule.height * sy * 0.5f - capsule.center.y * sy;
        }

        void Awake()
        {
            var capsule = characterMotor ? characterMotor.capsuleCollider : null;
            if (capsule) radius = capsule.radius * Mathf.Max(Mathf.Abs(capsule.transform.lossyScale.x), Mathf.Abs(capsule.transform.lossyScale.z));
            RecalculateStats();
            if (healthComponent) healthComponent.FillIfUnset();
        }

        void FindHurtBoxes(bool makeDefault = false)
        {
            Transform model = modelLocator ? modelLocator.modelTransform : null;
            hurtBoxGroup = model ? model.GetComponent<HurtBoxGroup>() : null;
            if (!hurtBoxGroup) hurtBoxGroup = GetComponentsInChildren<HurtBoxGroup>(true).FirstOrDefault();
            _mainHurtBox = hurtBoxGroup ? hurtBoxGroup.mainHurtBox : null;
            if (!_mainHurtBox) foreach (var box in GetComponentsInChildren<HurtBox>(true)) { _mainHurtBox = box; break; }
            if (!_mainHurtBox && makeDefault) _mainHurtBox = HurtBox.CreateDefault(this);
            foreach (var box in GetComponentsInChildren<HurtBox>(true)) if (!box.healthComponent) box.healthComponent = healthComponent;
        }

        void OnEnable() { if (!instances.Contains(this)) instances.Add(this); }
        void OnDisable() => instances.Remove(this);

        void Start()
        {
            FindHurtBoxes(true);
            RecalculateStats();
            if (healthComponent) healthComponent.FillIfUnset();
            onBodyStartGlobal?.Invoke(this);
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (aimTimer > 0f) aimTimer -= dt;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                var t = timedBuffs[i];
                t.timer -= dt;
                if (t.timer <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    if (t.def) RemoveBuffCore(t.def, true);
                }
                else timedBuffs[i] = t;
            }
            if (healthComponent && healthComponent.alive && regen > 0f && healthComponent.health < healthComponent.fullHealth)
                healthComponent.health = Mathf.Min(healthComponent.fullHealth, healthComponent.health + regen * dt);
            if (statsDirty) RecalculateStats();
        }

        public string GetDisplayName()
        {
            string s = Language.GetString(baseNameToken);
            return string.IsNullOrEmpty(s) ? name : s;
        }

        public bool RollCrit() => Util.CheckRoll(crit, 0f, master);

        public void MarkAllStatsDirty() => statsDirty = true;

        public void RecalculateStats()
        {
            statsDirty = false;
            var args = new RecalculateStatsAPI.StatHookEventArgs();
            RecalculateStatsAPI.Raise(this, args);
            float lv = level - 1f;
            float oldMax = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * lv;
            regen = baseRegen + levelRegen * lv;
            armor = baseArmor + levelArmor * lv + args.armorAdd;
            damage = (baseDamage + levelDamage * lv) * (1f + args.damageMultAdd);
            // Attack speed, crit, jump power and jump count take only their base values in this
            // stub. The game also adds per-level growth and the effects of items and buffs. Here,
            // only the level scaling above, the few RecalculateStatsAPI fields read, and the
            // Slow50 and Entangle buffs change any stat.
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
            float reduction = args.moveSpeedReductionMultAdd + (Has(RoR2Content.Buffs.Slow50) ? 0.5f : 0f);
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * lv) * (1f + args.moveSpeedMultAdd) / (1f + Mathf.Max(0f, reduction));
            if (Has(RoR2Content.Buffs.Entangle)) moveSpeed = 0f;
            acceleration = baseAcceleration * (moveSpeed / Mathf.Max(0.01f, baseMoveSpeed));
            jumpPower = baseJumpPower;
            maxJumpCount = baseJumpCount;
            if (healthComponent && healthComponent.alive && maxHealth > oldMax && oldMax > 0f)
                healthComponent.health += maxHealth - oldMax;
            if (healthComponent && healthComponent.health > healthComponent.fullHealth) healthComponent.health = healthComponent.fullHealth;
        }

        bool Has(BuffDef def) => def && buffs.TryGetValue(def, out int n) && n > 0;

        public bool HasBuff(BuffDef buffDef) => Has(buffDef);
        public int GetBuffCount(BuffDef buffDef) => buffDef && buffs.TryGetValue(buffDef, out int n) ? n : 0;

        /// <summary>
        /// This stub adds and removes buffs on any side, with no server check. In the game, buff
        /// changes are server-only.
        /// </summary>
        public void AddBuff(BuffDef buffDef)
        {
            if (!buffDef) return;
            int n = GetBuffCount(buffDef);
            if (n > 0 && !buffDef.canStack) return;
            SetCount(buffDef, n + 1, "+");
        }

        public void RemoveBuff(BuffDef buffDef) => RemoveBuffCore(buffDef, false);

        void RemoveBuffCore(BuffDef buffDef, bool expired)
        {
            int n = GetBuffCount(buffDef);
            if (n <= 0) return;
            SetCount(buffDef, n - 1, expired ? "-(expired)" : "-");
        }

        public void SetBuffCount(BuffIndex buffType, int newCount)
        {
            var def = BuffCatalog.GetBuffDef(buffType);
            if (!def) return;
            newCount = Mathf.Max(0, newCount);
            if (!def.canStack) newCount = Mathf.Min(1, newCount);
            if (newCount == GetBuffCount(def)) return;
            SetCount(def, newCount, "=");
        }

        void SetCount(BuffDef def, int count, string how)
        {
            if (count > 0) buffs[def] = count; else buffs.Remove(def);
            if (count <= 0) timedBuffs.RemoveAll(t => t.def == def);
            StandIn.Events.Log("buff", $"{name} {how}{def.name} x{count}");
            RecalculateStats();
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            if (!buffDef.canStack && Has(buffDef))
            {
                bool found = false;
                for (int i = 0; i < timedBuffs.Count; i++)
                    if (timedBuffs[i].def == buffDef)
                    {
                        found = true;
                        if (timedBuffs[i].timer < duration) timedBuffs[i] = new TimedBuff { def = buffDef, timer = duration };
                    }
                if (found) StandIn.Events.Log("buff", $"{name} ~{buffDef.name} refreshed {duration:0.##}s");
                return;
            }
            timedBuffs.Add(new TimedBuff { def = buffDef, timer = duration });
            AddBuff(buffDef);
        }

        public static event Action<CharacterBody> onInventoryChangedGlobal;
        internal void OnInventoryChanged()
        {
            RecalculateStats();
            onInventoryChangedGlobal?.Invoke(this);
        }

        public T AddItemBehavior<T>(int stack) where T : ItemBehavior
        {
            T behavior = GetComponent<T>();
            if (stack > 0)
            {
                if (!behavior)
                {
                    behavior = gameObject.AddComponent<T>();
                    behavior.body = this;
                }
                behavior.body = this;
                behavior.stack = stack;
                return behavior;
            }
            if (behavior) Destroy(behavior);
            return null;
        }
    }

    public partial class TeamComponent : MonoBehaviour
    {
        TeamIndex _teamIndex = TeamIndex.None;
        public TeamIndex teamIndex { get => _teamIndex; set => _teamIndex = value; }
        internal static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject) return TeamIndex.None;
            var team = gameObject.GetComponent<TeamComponent>();
            if (team) return team.teamIndex;
            var filter = gameObject.GetComponent<TeamFilter>();
            return filter ? filter.teamIndex : TeamIndex.None;
        }
    }

    public partial class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public partial struct TeamMask
    {
        public byte a;
        internal bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;
        internal void AddTeam(TeamIndex teamIndex) { if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a |= (byte)(1 << (int)teamIndex); }
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            var m = new TeamMask();
            for (var t = TeamIndex.Neutral; t < TeamIndex.Count; t++) if (t != teamIndex) m.AddTeam(t);
            return m;
        }
    }

    public static partial class FriendlyFireManager
    {
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            if (!victim) return false;
            var team = victim.body && victim.body.teamComponent ? victim.body.teamComponent.teamIndex : TeamComponent.GetObjectTeam(victim.gameObject);
            return attackerTeamIndex == TeamIndex.None || team == TeamIndex.None || team != attackerTeamIndex;
        }
        internal static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex) => ShouldDirectHitProceed(victim, attackerTeamIndex);
    }

    public partial class MinionOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster { get; set; }
    }

    public partial class CharacterMaster : NetworkBehaviour
    {
        static readonly List<CharacterMaster> instances = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = new ReadOnlyCollection<CharacterMaster>(instances);

        public GameObject bodyPrefab;
        public bool isBoss;
        TeamIndex _teamIndex = TeamIndex.Monster;
        public TeamIndex teamIndex { get => _teamIndex; set { _teamIndex = value; var b = GetBody(); if (b && b.teamComponent) b.teamComponent.teamIndex = value; } }
        GameObject bodyInstanceObject;

        public Inventory inventory => GetComponent<Inventory>();
        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        void OnEnable() { if (!instances.Contains(this)) instances.Add(this); }
        void OnDisable() => instances.Remove(this);

        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            var old = GetBody();
            if (old) Destroy(old.gameObject);
            if (!GetComponent<Inventory>()) gameObject.AddComponent<Inventory>();
            var go = Instantiate(bodyPrefab, position, rotation);
            var body = go.GetComponent<CharacterBody>();
            bodyInstanceObject = go;
            if (body)
            {
                body.master = this;
                if (body.teamComponent) body.teamComponent.teamIndex = teamIndex;
                body.OnInventoryChanged();
                if (body.healthComponent) body.healthComponent.health = body.healthComponent.fullHealth;
                if (body.preferredInitialStateType.stateType != null)
                    EntityStateMachine.FindByCustomName(go, "Body")?.SetNextState(EntityStateCatalog.InstantiateState(body.preferredInitialStateType));
            }
            StandIn.Events.Log("spawn", $"{go.name} (master {name}, team {teamIndex}) at {position}");
            return body;
        }
    }

    public partial class PlayerCharacterMasterController : MonoBehaviour
    {
        static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = new ReadOnlyCollection<PlayerCharacterMasterController>(list);
        public CharacterMaster master => GetComponent<CharacterMaster>();
        void OnEnable() { if (!list.Contains(this)) list.Add(this); }
        void OnDisable() => list.Remove(this);
    }
}
