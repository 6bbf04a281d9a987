// Stand-in for the game's health and damage pipeline: HealthComponent, DamageInfo/Report, damage types, events, death.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using R2API;

namespace RoR2
{
    [Flags] public enum DamageType : uint { Generic = 0, NonLethal = 1, BypassArmor = 2, Stun1s = 4, Silent = 8, FallDamage = 16, DoT = 32 }
    [Flags] public enum DamageTypeExtended : ulong { Generic = 0 }
    [Flags] public enum DamageSource : uint { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8 }
    public enum DamageColorIndex : byte { Default, Poison, Heal, CritHeal, Item, Bleed, WeakPoint, Void, Count }

    public partial struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;
        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType; this.damageTypeExtended = damageTypeExtended; this.damageSource = damageSource;
        }
        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special);
        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) { a.damageType |= b; return a; }
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b)
            => new DamageTypeCombo(a.damageType | b.damageType, a.damageTypeExtended | b.damageTypeExtended, a.damageSource | b.damageSource);
        public override string ToString() => $"{damageType}/{damageSource}";
    }

    public partial struct ProcChainMask
    {
        public uint mask;
    }

    public partial class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public HurtBox inflictedHurtbox;
        public ProcChainMask procChainMask;
        public bool rejected;
        internal readonly HashSet<DamageAPI.ModdedDamageType> moddedDamageTypes = new HashSet<DamageAPI.ModdedDamageType>();
    }

    public partial class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody;
        public CharacterBody attackerBody;
        public TeamIndex victimTeamIndex = TeamIndex.None;
        public TeamIndex attackerTeamIndex = TeamIndex.None;
        public float damageDealt;

        internal DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            victimBody = victim ? victim.body : null;
            victimTeamIndex = victimBody && victimBody.teamComponent ? victimBody.teamComponent.teamIndex : TeamComponent.GetObjectTeam(victim ? victim.gameObject : null);
            var attacker = damageInfo?.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerTeamIndex = attackerBody && attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamComponent.GetObjectTeam(attacker);
        }
    }

    public interface IOnIncomingDamageServerReceiver { void OnIncomingDamageServer(DamageInfo damageInfo); }

    public partial class HealthComponent : MonoBehaviour
    {
        public float health;
        internal bool dead;
        CharacterBody _body;
        public CharacterBody body { get { if (!_body || _body.gameObject != gameObject) _body = GetComponent<CharacterBody>(); return _body; } }
        public float fullHealth => body ? body.maxHealth : 100f;
        /// <summary>
        /// Shield and barrier are not modelled, so both combined values equal plain health; in the
        /// game they include shield and barrier.
        /// </summary>
        public float fullCombinedHealth => fullHealth;
        public float combinedHealth => health;
        public bool alive => !dead && health > 0f;

        void Awake()
        {
            if (body) body.RecalculateStats();
            FillIfUnset();
        }

        internal void FillIfUnset()
        {
            if (!dead && health <= 0f) health = fullHealth;
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive || !NetworkServer.active) return;
            On.RoR2.HealthComponent.Invoke(this, damageInfo, (self, info) => self.TakeDamageProcess(info));
        }

        static string Who(GameObject g) => g ? g.name : "world";

        void TakeDamageProcess(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive) return;
            var b = body;
            if (b && (b.HasBuff(RoR2Content.Buffs.HiddenInvincibility) || b.HasBuff(RoR2Content.Buffs.Immune)))
                damageInfo.rejected = true;
            if (!damageInfo.rejected)
                foreach (var receiver in GetComponents<IOnIncomingDamageServerReceiver>())
                {
                    receiver.OnIncomingDamageServer(damageInfo);
                    if (damageInfo.rejected) break;
                }
            if (damageInfo.rejected)
            {
                StandIn.Events.Log("hit", $"{Who(damageInfo.attacker)} -> {name}: rejected ({damageInfo.damage:0.##})");
                return;
            }

            var attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            // Only crit, armor and the NonLethal, BypassArmor and Stun1s flags shape the amount;
            // the game's shields, barrier and item effects are left out. Example: 10 damage, crit,
            // armor 25 gives 20 × 100 / 125 = 16.
            float amount = damageInfo.damage;
            if (damageInfo.crit) amount *= 2f;
            if ((damageInfo.damageType.damageType & DamageType.BypassArmor) == 0)
            {
                float armor = b ? b.armor : 0f;
                amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            amount = Mathf.Max(0f, amount);

            float after = health - amount;
            if ((damageInfo.damageType.damageType & DamageType.NonLethal) != 0 && after < 1f) after = Mathf.Min(health, 1f);
            float dealt = health - after;
            health = after;

            if (damageInfo.force != Vector3.zero) TakeDamageForce(damageInfo.force, false, false);
            if ((damageInfo.damageType.damageType & DamageType.Stun1s) != 0 && alive)
            {
                var stun = GetComponent<SetStateOnHurt>();
                if (stun && stun.canBeStunned) stun.SetStun(1f);
            }

            var tags = DamageAPI.Describe(damageInfo);
            StandIn.Events.Log("hit", $"{Who(damageInfo.attacker)} -> {name}: {dealt:0.##}{(damageInfo.crit ? " crit" : "")} [{damageInfo.damageType}{tags}] hp {Mathf.Max(0f, health):0.##}/{fullHealth:0.##}");

            var report = new DamageReport(damageInfo, this, dealt);
            GlobalEventManager.ServerDamageDealt(report);
            if (health <= 0f && !dead)
            {
                dead = true;
                health = 0f;
                StandIn.Events.Log("death", $"{name} killed by {Who(damageInfo.attacker)}");
                GetComponent<CharacterDeathBehavior>()?.OnDeath();
                GlobalEventManager.OnCharacterDeath(report);
            }
        }

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            var b = body;
            var motor = b ? b.characterMotor : GetComponent<CharacterMotor>();
            if (motor)
            {
                if (!alwaysApply && b && b.isChampion) return;
                motor.velocity += force / Mathf.Max(1f, motor.mass);
                if (force.y > 0f && motor.Motor) motor.Motor.ForceUnground(0.1f);
                if (disableAirControlUntilCollision) motor.disableAirControlUntilCollision = true;
                return;
            }
            var rb = b ? b.rigidbody : GetComponent<Rigidbody>();
            if (rb) rb.velocity += force / Mathf.Max(0.01f, rb.mass);
        }

        /// <summary>
        /// procChainMask and nonRegen are ignored and no healing bonuses apply, unlike the game's
        /// Heal.
        /// </summary>
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            float healed = health - before;
            StandIn.Events.Log("heal", $"{name} +{healed:0.##} hp {health:0.##}/{fullHealth:0.##}");
            return healed;
        }
    }

    public partial class GlobalEventManager : MonoBehaviour
    {
        static GlobalEventManager _instance;
        public static GlobalEventManager instance
        {
            get
            {
                if (!_instance)
                {
                    var go = new GameObject("GlobalEventManager");
                    _instance = go.AddComponent<GlobalEventManager>();
                }
                return _instance;
            }
        }
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;

        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
        internal static void OnCharacterDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);

        /// <summary>
        /// Empty here, so no on-hit item effects run; the game triggers them in these methods.
        /// </summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }

    public partial class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = Array.Empty<EntityStateMachine>();
        public bool canBeHitStunned = true;
        public bool canBeStunned = true;
        public bool canBeFrozen = true;

        public void SetStun(float duration)
        {
            if (!canBeStunned) return;
            var machine = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            StandIn.Events.Log("stun", $"{name} {duration:0.##}s");
            if (!machine) return;
            var health = GetComponent<HealthComponent>();
            if (health && !health.alive) return;
            if (machine.state is StunState current)
            {
                // A renewal leaves at least duration from now and never shortens a longer stun.
                current.ExtendStun(Mathf.Max(0f, current.fixedAge + duration - current.stunDuration));
                return;
            }
            machine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Frozen);
            foreach (var idle in idleStateMachine) if (idle) idle.SetNextState(new Idle());
        }
    }

    public partial class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = Array.Empty<EntityStateMachine>();

        internal void OnDeath()
        {
            var machine = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (machine)
            {
                var state = EntityState.Instantiate(deathState);
                if (state != null) machine.SetState(state);
            }
            foreach (var idle in idleStateMachine) if (idle) idle.SetNextState(new Idle());
        }
    }

    public partial class DeathRewards : MonoBehaviour
    {
        /// <summary>
        /// Plain fields: nothing here pays out gold or experience on death, as the game's component
        /// does.
        /// </summary>
        public uint goldReward;
        public uint expReward;
        public PickupDropTable bossDropTable;
    }
}
