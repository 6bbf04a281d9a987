/*
 * Sets up a prefab's skill slots and fills them with skill defs. ClearGenericSkills strips the
 * existing GenericSkill components. CreateGenericSkillWithSkillFamily adds one GenericSkill with
 * an empty, registered SkillFamily and hooks it into the SkillLocator slot. The Add*Skills methods
 * then find that slot through the locator and append the defs made by CreateSkillDef as variants.
 * A slot must therefore be created before skills are added to it, and the prefab needs a
 * SkillLocator. SlotSteppedSkillDef replaces how a stepped combo's step resets.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace SasukeRinneganMod.Modules
{
    // Skill slots with their families, and skill defs built from a SkillDefInfo.
    public static class Skills
    {
        // Takes every skill off the prefab, so a body (or a clone of one) gets only the slots set up after.
        public static void ClearGenericSkills(GameObject prefab)
        {
            foreach (GenericSkill skill in prefab.GetComponents<GenericSkill>())
            {
                // DestroyImmediate means the old components are already gone when the new slots
                // are added and looked up.
                UnityEngine.Object.DestroyImmediate(skill);
            }
        }

        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject prefab, SkillSlot skillSlot, bool hidden)
        {
            // The prefab must carry a SkillLocator for the four named slots to be hooked up.
            SkillLocator skillLocator = prefab.GetComponent<SkillLocator>();
            GenericSkill skill = prefab.AddComponent<GenericSkill>();
            // A prefab named "XBody" with slot Primary gives the skill "XBodyPrimary" and the
            // family "XBodyPrimaryFamily".
            skill.skillName = prefab.name + skillSlot;
            skill.hideInCharacterSelect = hidden;

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = prefab.name + skillSlot + "Family";
            family.variants = new SkillFamily.Variant[0];
            // The family starts with no variants; the Add*Skills calls fill it.
            skill._skillFamily = family;
            Content.AddSkillFamily(family);

            // Any other SkillSlot value leaves the skill off the locator, as a plain GenericSkill
            // on the prefab.
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }
            return skill;
        }

        public static void AddPrimarySkills(GameObject prefab, params SkillDef[] skillDefs)
        {
            // Needs the primary slot already created by CreateGenericSkillWithSkillFamily, or the
            // locator's primary is empty.
            AddSkillsToFamily(prefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        public static void AddSecondarySkills(GameObject prefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(prefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        public static void AddUtilitySkills(GameObject prefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(prefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        public static void AddSpecialSkills(GameObject prefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(prefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        // Each skill becomes one more variant; the first one added is the default.
        internal static void AddSkillsToFamily(SkillFamily skillFamily, SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                // The array grows by one per def; a family holding one variant that gets two defs
                // ends with three, the new ones at indices 1 and 2.
                int index = skillFamily.variants.Length;
                Array.Resize(ref skillFamily.variants, index + 1);
                // With no unlockable the variant is always available; its viewable node is keyed
                // by the skill's name token.
                skillFamily.variants[index] = new SkillFamily.Variant
                {
                    skillDef = skillDef,
                    unlockableDef = null,
                    viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
                };
            }
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            // A plain SkillDef; use the generic overload for a subclass.
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            // Generic so subclasses such as SlotSteppedSkillDef get the same fields copied.
            T skillDef = ScriptableObject.CreateInstance<T>();

            skillDef.skillName = skillDefInfo.skillName;
            // The Unity object name is set to the skill name as well.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;

            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            // Registered before it is returned; each call makes and registers a new def.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    // What a skill def is made of; the defaults are those of a plain one-charge combat skill.
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        /// <summary>
        /// The skill runs on the body machine with this custom name, so that machine must exist on
        /// the body.
        /// </summary>
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        /// <summary>
        /// Zero by default, so the skill has no cooldown unless this is set.
        /// </summary>
        public float baseRechargeInterval;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool resetCooldownTimerOnUse;
        /// <summary>
        /// A skill assigned to a slot starts with full stock.
        /// </summary>
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool mustKeyPress;

        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        /// <summary>
        /// Keeps every field at its declared default.
        /// </summary>
        public SkillDefInfo() { }

        // A primary: no cooldown, held down to repeat; an agile one keeps the sprint going.
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // Only the sprint rule depends on agile; the cooldown, stock and combat fields keep
            // their defaults.
            cancelSprintingOnActivation = !agile;
        }
    }

    // A stepped skill whose step grace runs only while its slot's machine is idle: the activation state
    // hands over to the swing states at once, so the stock rule (grace counted outside the activation
    // state) would reset the combo in the middle of a long swing.
    public class SlotSteppedSkillDef : SteppedSkillDef
    {
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            // The step and idle timer are read before base runs, since base advances them by its
            // own rule and they are overwritten below.
            InstanceData data = skillSlot.skillInstanceData as InstanceData;
            int step = data != null ? data.step : 0;
            float idle = data != null ? data.stepResetTimer : 0f;

            base.OnFixedUpdate(skillSlot, deltaTime);
            // Without this instance data the stock behaviour is left as base set it.
            if (data == null) return;

            // the slot's own rule replaces the stock one
            EntityStateMachine machine = skillSlot.stateMachine;
            // The slot counts as busy while its machine is out of its main state; a missing
            // machine counts as idle.
            bool busy = machine && !machine.IsInMainState();
            // While busy the timer stays at 0, so the step is kept for the whole swing.
            data.stepResetTimer = busy ? 0f : idle + deltaTime;
            // With a grace of 0.5, an idle time of 0.45 and a delta of 0.1 give 0.55, which is
            // past the grace, so the combo goes back to step 0.
            data.step = data.stepResetTimer > stepGraceDuration ? 0 : step;
        }
    }
}
