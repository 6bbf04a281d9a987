using EntityStates;
using RoR2;
using RoR2.Skills;
using SasukeRinneganMod.Modules;
using UnityEngine;

namespace SasukeRinneganMod.Forms
{
    // The loadout row that picks between the plain Ogi and a form.
    public static class FormChoice
    {
        // An entry of the row only: it never sits in a skill slot, so it never activates.
        public static SkillDef Variant(string skillName, string nameToken, string descToken, Sprite icon)
        {
            return Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = skillName,
                skillNameToken = nameToken,
                skillDescriptionToken = descToken,
                skillIcon = icon,
                activationState = new SerializableEntityStateType(typeof(Idle)),
                activationStateMachineName = "Body",
            });
        }

        // The choices and their unlockables pair up by index; a null unlockable is open from the start.
        public static void Add(GameObject bodyPrefab, SkillDef[] choices, UnlockableDef[] unlockables)
        {
            // A row outside the four slots: in the loadout, never on the skill bar.
            GenericSkill row = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.None, false);
            row.skillName = bodyPrefab.name + "Ogi";
            SkillFamily family = row.skillFamily;
            family.name = bodyPrefab.name + "OgiFamily";
            Skills.AddSkillsToFamily(family, choices);
            for (int i = 0; unlockables != null && i < unlockables.Length && i < choices.Length; i++)
                family.variants[i].unlockableDef = unlockables[i];
        }

        // True when the body's loadout put this choice in its row.
        internal static bool Selected(CharacterBody body, SkillDef choice)
        {
            if (!body || !choice) return false;
            foreach (GenericSkill skill in body.GetComponents<GenericSkill>())
                if (skill.skillDef == choice) return true;
            return false;
        }
    }
}
