/*
 * Builds the AI master for Sasuke from the body prefab and gives it its skill drivers. Init
 * creates the master and tunes its aim, then adds five skill drivers through AddDriver and finally
 * one catch-all chase driver. Drivers are added as components one after another, so the order they
 * are added in is also their priority order. The chase driver matches at any range with no checks,
 * so it has to stay last or it would shadow every skill.
 */
using RoR2;
using RoR2.CharacterAI;
using SasukeRinneganMod.Modules;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    // Skill drivers for the AI-controlled Sasuke, checked in order.
    public static class SasukeAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject master = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            BaseAI baseAI = master.GetComponent<BaseAI>();
            // A short damp time and a cap of 360 degrees per second let the aim swing onto a new
            // target quickly.
            baseAI.aimVectorDampTime = 0.1f;
            baseAI.aimVectorMaxSpeed = 360f;

            // Worked example with a target 10 m away. This driver wins if Special is ready.
            // Otherwise Amenotejikara (20–55) and Enton (16–26) fail on range, and Chidori (6–16)
            // is taken if Secondary is ready. If it is not, Kusanagi (0–5) fails on range and
            // Chase closes the distance.
            AISkillDriver chibaku = AddDriver(master, "Use Special Chibaku Tensei", SkillSlot.Special, 6f, 45f, true);
            chibaku.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;

            AISkillDriver amenotejikara = AddDriver(master, "Use Utility Amenotejikara", SkillSlot.Utility, 20f, 55f, true);
            amenotejikara.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;

            AISkillDriver enton = AddDriver(master, "Use Secondary Enton Chidori", SkillSlot.Secondary, 16f, 26f, true);
            // Enton and Chidori share the Secondary slot and split it by range. The 0.7 s override
            // keeps Enton selected for that long before the drivers are evaluated again.
            enton.driverUpdateTimerOverride = 0.7f;

            AISkillDriver chidori = AddDriver(master, "Use Secondary Chidori", SkillSlot.Secondary, 6f, 16f, true);
            chidori.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;

            // Primary skips both the readiness and the line-of-sight checks, so inside 5 m it
            // fires whenever no driver above it qualifies.
            AddDriver(master, "Use Primary Kusanagi", SkillSlot.Primary, 0f, 5f, false, false);
            AddChase(master);
        }

        /// <summary>
        /// Sets shared defaults: unlimited selections, chase and aim at the current enemy, and a
        /// held button. Callers override the press type on the returned driver when a skill needs
        /// tapping.
        /// </summary>
        private static AISkillDriver AddDriver(GameObject master, string name, SkillSlot slot, float minDistance,
            float maxDistance, bool requireLineOfSight, bool requireSkillReady = true)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            driver.requireSkillReady = requireSkillReady;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.selectionRequiresTargetLoS = requireLineOfSight;
            driver.selectionRequiresOnGround = false;
            driver.selectionRequiresAimTarget = false;
            // -1 removes any cap on how many times the driver can be selected.
            driver.maxTimesSelected = -1;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.activationRequiresTargetLoS = requireLineOfSight;
            driver.activationRequiresAimTargetLoS = false;
            // Only the primary fires without aim confirmation, so every other skill waits until
            // the aim is on target.
            driver.activationRequiresAimConfirmation = slot != SkillSlot.Primary;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.moveInputScale = 1f;
            driver.aimType = AISkillDriver.AimType.AtMoveTarget;
            driver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            return driver;
        }

        // Open-ended chase so Sasuke never idles with a target in sight.
        private static void AddChase(GameObject master)
        {
            AISkillDriver chase = master.AddComponent<AISkillDriver>();
            chase.customName = "Chase";
            chase.skillSlot = SkillSlot.None;
            chase.requireSkillReady = false;
            chase.minDistance = 0f;
            // Infinite maximum range with no skill and no checks means this driver always
            // qualifies once evaluation reaches it.
            chase.maxDistance = float.PositiveInfinity;
            chase.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            chase.activationRequiresTargetLoS = false;
            chase.activationRequiresAimTargetLoS = false;
            chase.activationRequiresAimConfirmation = false;
            chase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chase.moveInputScale = 1f;
            chase.aimType = AISkillDriver.AimType.AtMoveTarget;
            chase.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
