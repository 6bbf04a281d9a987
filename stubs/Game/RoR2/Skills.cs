// Stand-in for the game's skills: SkillDef, SteppedSkillDef, SkillFamily, GenericSkill (stock/recharge/overrides), SkillLocator.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }

        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public string activationStateMachineName = "Weapon";
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            var m = skillSlot.stateMachine;
            return IsReady(skillSlot) && m && !m.HasPendingState() && m.CanInterruptState(interruptPriority);
        }

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = EntityState.Instantiate(activationState);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            var state = InstantiateNextState(skillSlot);
            skillSlot.stateMachine.SetInterruptState(state, interruptPriority);
            if (cancelSprintingOnActivation && skillSlot.characterBody) skillSlot.characterBody.isSprinting = false;
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
            StandIn.Events.Log("skill", $"{skillSlot.gameObject.name}: {skillName ?? name} -> {state?.GetType().Name} on {activationStateMachineName}");
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            if (beginSkillCooldownOnSkillEnd && skillSlot.stateMachine && skillSlot.stateMachine.state != null
                && skillSlot.stateMachine.state.GetType() == activationState.stateType) return;
            skillSlot.RunRecharge(deltaTime);
        }
    }

    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter { void SetStep(int i); }
        public class InstanceData : BaseSkillInstanceData { public int step; public float stepResetTimer; }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter && skillSlot.skillInstanceData is InstanceData data) setter.SetStep(data.step);
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData data)
            {
                data.step++;
                if (data.step >= stepCount) data.step = 0;
                data.stepResetTimer = 0f;
            }
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData data)) return;
            var m = skillSlot.stateMachine;
            bool running = m && m.state != null && m.state.GetType() == activationState.stateType;
            data.stepResetTimer = running ? 0f : data.stepResetTimer + deltaTime;
            if (data.stepResetTimer > stepGraceDuration) data.step = 0;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = Array.Empty<Variant>();
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants != null && defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }
}

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Contextual, Replacement, Network }
        private struct SkillOverride { public object source; public SkillDef skillDef; public SkillOverridePriority priority; }

        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef defaultSkillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;

        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; set; }
        public EntityStateMachine stateMachine { get; private set; }
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        private readonly List<SkillOverride> overrides = new List<SkillOverride>();

        public int stock;
        public float rechargeStopwatch;
        /// <summary>
        /// Only the skill's own base values count here. The game's GenericSkill also adds bonus
        /// stock from the body and scales the recharge interval by the body's cooldown modifiers.
        /// </summary>
        public int maxStock => skillDef ? Mathf.Max(0, skillDef.baseMaxStock) : 0;
        public float finalRechargeInterval => skillDef ? Mathf.Max(0f, skillDef.baseRechargeInterval) : 0f;
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;

        private void Awake()
        {
            overrides.Clear();
            skillDef = null;
            skillInstanceData = null;
            if (!baseSkill) baseSkill = defaultSkillDef;
            Refresh(true);
        }

        private void Start()
        {
            if (skillDef && !stateMachine) stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
        }

        private void FixedUpdate()
        {
            if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
            Refresh(true);
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            for (int i = 0; i < overrides.Count; i++)
                if (overrides[i].source == source && overrides[i].skillDef == skillDef && overrides[i].priority == priority) return;
            overrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            Refresh(true);
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            int i = overrides.FindIndex(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            if (i < 0) return;
            overrides.RemoveAt(i);
            Refresh(true);
        }

        private void Refresh(bool restock)
        {
            SkillDef wanted = baseSkill;
            int best = -1;
            for (int i = 0; i < overrides.Count; i++)
                if ((int)overrides[i].priority >= best) { best = (int)overrides[i].priority; wanted = overrides[i].skillDef; }
            if (wanted == skillDef) return;
            skillDef = wanted;
            skillInstanceData = null;
            stateMachine = null;
            rechargeStopwatch = 0f;
            if (!skillDef) { stock = 0; return; }
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            skillInstanceData = skillDef.OnAssigned(this);
            if (restock && skillDef.fullRestockOnAssign) stock = maxStock;
            else stock = Mathf.Min(stock, maxStock);
        }

        private bool disabled { get { var b = characterBody; return b && b.HasBuff(DLC2Content.Buffs.DisableAllSkills); } }
        public bool IsReady() => skillDef && !disabled && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && !disabled && EnsureMachine() && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            OnExecute();
            return true;
        }

        public void OnExecute()
        {
            if (skillDef && EnsureMachine()) skillDef.OnExecute(this);
        }

        private bool EnsureMachine()
        {
            if (!stateMachine && skillDef) stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            return stateMachine;
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) { rechargeStopwatch = 0f; return; }
            rechargeStopwatch += dt;
            float interval = finalRechargeInterval;
            while (stock < maxStock && rechargeStopwatch >= interval)
            {
                rechargeStopwatch -= interval;
                stock = Mathf.Min(maxStock, stock + (skillDef ? skillDef.rechargeStock : 1));
                if (interval <= 0f) { stock = maxStock; break; }
            }
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        public void Reset() { rechargeStopwatch = 0f; stock = maxStock; }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        public SkillSlot FindSkillSlot(GenericSkill skillComponent)
        {
            if (!skillComponent) return SkillSlot.None;
            if (skillComponent == primary) return SkillSlot.Primary;
            if (skillComponent == secondary) return SkillSlot.Secondary;
            if (skillComponent == utility) return SkillSlot.Utility;
            if (skillComponent == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }
}
