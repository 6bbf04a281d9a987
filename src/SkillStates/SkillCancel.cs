using EntityStates;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
    // Checks whether the player is asking for another skill while a move plays,
    // and steps the Weapon machine back to Idle so the move can be left.
    internal static class SkillCancel
    {
        // True when any skill's button is down and that skill is ready. A press
        // that was already claimed only counts when heldCounts is set and the
        // skill does not need a fresh key press.
        public static bool Requested(SkillLocator skills, InputBankTest inputs, bool heldCounts)
        {
            if (!skills || !inputs)
            {
                return false;
            }
            return Wants(skills.primary, inputs.skill1, heldCounts)
                || Wants(skills.secondary, inputs.skill2, heldCounts)
                || Wants(skills.utility, inputs.skill3, heldCounts)
                || Wants(skills.special, inputs.skill4, heldCounts);
        }

        private static bool Wants(GenericSkill skill, InputBankTest.ButtonState button, bool heldCounts)
        {
            if (!skill || !button.down)
            {
                return false;
            }
            // A claimed press is ignored for skills that need a fresh press, and for all skills
            // unless heldCounts is set.
            if (button.hasPressBeenClaimed && (skill.mustKeyPress || !heldCounts))
            {
                return false;
            }
            return skill.IsReady();
        }

        // Returns the Weapon machine to Idle when it is not in its main state.
        public static void CancelCombo(GameObject body)
        {
            // With no Weapon machine on the body nothing changes.
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(body, "Weapon");
            if (weapon && !weapon.IsInMainState())
            {
                // Leaving the main state alone avoids restarting a machine that is already idle or
                // between combos.
                weapon.SetState(new Idle());
            }
        }
    }
}
