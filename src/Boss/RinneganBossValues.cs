/*
 * Holds the boss's tuning numbers as constants and static arrays, grouped by shared name prefix.
 * Nothing here computes; states read the values directly. In particular, RgSusKneel reads
 * kneelTime, kneelDown and kneelUp, RgSusStagger reads staggerTime, and RgSusTake reads the take
 * group. Several values only make sense against one another or against literals in those states,
 * and the comments at each group trace those ties with their numbers.
 */
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss {
    public static class RinneganBossValues {
        public const float scale = 2.5f;

        public const float maxHealth = 3800f;
        /// <summary>
        /// levelHealth is 30% of maxHealth (1140 / 3800).
        /// </summary>
        public const float levelHealth = 1140f;
        public const float armor = 25f;
        public const float damage = 20f;
        public const float levelDamage = 4f;

        public const float moveSpeed = 13f;
        public const float mass = 3200f;

        public const float susanooHealth = 1.3f;
        public const float susanooArmor = 15f;
        public const float susanooDamage = 0.3f;
        public const float susanooScale = 2.2f;

        public const float poolMargin = 18f;
        public const float homeAhead = 15f;
        public const float homeRadius = 10f;
        public const float homeTurn = 30f;
        public const float patternTurn = 40f;

        public const float walkingSpeed = 2f;
        /// <summary>
        /// Each gapMin sits below its gapMax: 8 to 11, then 7 to 10.
        /// </summary>
        public const float gapMin1 = 8f;
        public const float gapMax1 = 11f;
        public const float gapMin2 = 7f;
        public const float gapMax2 = 10f;
        public const float damageMemory = 10f;
        public const float targetHold = 4f;
        public const float targetSwitchShare = 0.6f;
        public const float basicReach = 9f;
        public const float basicRest = 1.5f;
        public const float patternRest = 1.5f;
        public const float levelHeight = 6f;

        public const float chaseDistance = 30f;
        public const float chaseDelay = 1.2f;
        public const float chaseCooldown = 4f;
        public const float airSettle = 3f;
        public const float stuckTime = 3f;

        public const float phaseTwoBreath = 3f;

        public const float entranceFall = 1.1f;
        public const float entranceHeight = 45f;
        public const float entranceSwapAt = 1.5f;
        public const float entranceAfter = 1.8f;
        public const float entranceRadius = 8f;
        public const float entranceDamage = 1.5f;
        public const float entranceForce = 2400f;

        public const float comboWindup = 0.55f;
        public const float comboRadius = 8f;
        public const float comboHalfAngle = 70f;
        public const float comboTurn = 30f;
        public const float comboRecover = 1f;
        public const float comboForce = 800f;
        public const float comboLastForce = 2600f;
        public const float comboLastLift = 800f;

        public const float rocksCooldown = 14f;
        /// <summary>
        /// rocksCount (2) and rocksCountLow (3) both stay below rocksMost (4).
        /// </summary>
        public const int rocksCount = 2;
        public const int rocksCountLow = 3;
        public const int rocksMost = 4;
        public const float rocksRise = 0.9f;
        public const float rocksWarning = 1f;
        public const float rocksEvery = 0.3f;
        public const float rocksRadius = 6f;
        public const float rocksDamage = 4.5f;

        public const float rockLife = 30f;

        public const int indraRocks = 3;
        public const float indraDraw = 4f;
        public const float indraSwapBefore = 1.5f;
        public const float indraSwapWarning = 0.8f;
        public const float indraDamage = 8f;
        public const float indraSize = 2.5f;

        public const float changeSwap = 0.8f;
        public const float changeRise = 1.2f;
        public const float changeRiseHeight = 14f;
        public const float changeForm = 2f;
        public const float changeDescend = 1.6f;
        public const float changeAfter = 1f;

        public const float poolSpread = 30f;
        public const float poolSpreadAngle = 45f;

        public const float changeCameraAhead = 62f;
        public const float changeCameraUp = 16f;
        public const float gemBonus = 0.5f;
        public const float gemShare = 0.04f;
        public const float gemRadius = 3f;

        /// <summary>
        /// RgSusStagger moves to the main state once fixedAge reaches this, so the flinch lasts 1 s
        /// of fixed time.
        /// </summary>
        public const float staggerTime = 1f;

        /// <summary>
        /// The kneel's full length in fixed time; RgSusKneel also subtracts kneelUp from it to
        /// start the rise, so it must stay above kneelUp or the rise fires on the first frame.
        /// </summary>
        public const float kneelTime = 5f;
        public const float kneelTaken = 0.3f;
        /// <summary>
        /// Holds the same clip name that RgSusKneel plays and measures.
        /// </summary>
        public const string kneelState = "SusExit";

        /// <summary>
        /// kneelDown and kneelUp are checked against Update's age: at 0.6 s the roll rate is set,
        /// and with kneelTime 5 the rise starts at 5 − 0.7 = 4.3 s and is handed 0.7 s, filling the
        /// gap to the 5 s exit.
        /// </summary>
        public const float kneelDown = 0.6f;
        public const float kneelDownShare = 0.3f;
        public const float kneelUp = 0.7f;

        public const float slashWindup = 0.9f;
        public const float slashDuration = 1.2f;
        public const float slashRadius = 26f;
        public const float slashHalfAngle = 70f;
        public const float slashDamage = 4f;
        public const float slashForce = 2600f;

        public const float lowCooldown = 12f;
        public const float lowWindup = 1.2f;
        public const float lowRadius = 45f;
        public const float lowHalfAngle = 90f;
        public const float lowHeight = 2f;
        public const float lowDamage = 5f;

        public const float waveCooldown = 14f;
        public const float waveWindup = 1f;
        public const float waveSpeed = 25f;
        public const float waveReach = 60f;
        public const float waveHalfWidth = 4f;
        public const float waveDamage = 4.5f;

        public const float rushCooldown = 16f;
        public const float rushCrouch = 1f;
        public const float rushSpeed = 45f;

        public const float rushLength = 70f;
        public const float rushHalfWidth = 7f;
        public const float rushDamage = 4f;

        public const float rushBoltDelay = 0.4f;
        public const float rushBoltDamage = 1.5f;

        public const float greatCooldown = 18f;
        public const float greatRise = 1f;
        public const float greatWarning = 1.2f;
        public const float greatLength = 60f;
        public const float greatHalfWidth = 4f;
        public const float greatDamage = 8f;

        public const float chidoriSusCooldown = 16f;
        public const float chidoriSusGather = 1f;
        public const float chidoriSusSpeed = 45f;
        public const float chidoriSusDamage = 6f;
        public const float chidoriSusBurstRadius = 9f;
        public const float chidoriSusBurstDamage = 4f;

        public const float meteorsCooldown = 30f;
        /// <summary>
        /// meteorsCount and islesMost are both 9.
        /// </summary>
        public const int meteorsCount = 9;
        public const int islesMost = 9;
        public const float meteorsWarning = 1.2f;
        public const float meteorsEvery = 0.25f;
        public const float meteorsRadius = 6f;
        public const float meteorsDamage = 4.5f;
        public const float isleLife = 45f;

        public const float wingsCooldown = 28f;
        public const float wingsClosed = 3f;
        public const float wingsWaterWarning = 1.2f;
        public const float wingsRadius = 20f;
        public const float wingsDamage = 4f;
        public const float waterDamage = 3.5f;
        public const float waterSlow = 3f;

        public const float takeBelow = 0.5f;
        public const float takeCooldown = 30f;
        /// <summary>
        /// RgSusTake locks its aim one second before this (3 s) and looses at it (4 s); its hand-on
        /// at 4.8 s is a literal there, so raising takeDraw past 4.8 puts the loose after the
        /// hand-on.
        /// </summary>
        public const float takeDraw = 4f;
        /// <summary>
        /// The struck strip's length in metres along the locked aim; Loose spaces its eight bursts
        /// 90 / 8 = 11.25 m apart and shakes at the 45 m midpoint.
        /// </summary>
        public const float takeLength = 90f;
        /// <summary>
        /// Half the strip's width, passed to RgStrike.InStrip, so the hit band is 8 m wide.
        /// </summary>
        public const float takeHalfWidth = 4f;
        public const float takeDamage = 8f;
        /// <summary>
        /// RgSusTake scales the arrow mesh so its depth equals this and centres it 10 m ahead of
        /// the chest, half of 20, which puts the tail at the chest. The flying copy starts the same
        /// half-length ahead.
        /// </summary>
        public const float takeArrowLength = 20f;
        public const float upTime = 3f;
        public const float upCooldown = 6f;

        public const float deathCrack = 1.2f;
        public const float deathStand = 1.4f;
        public const float deathLeave = 0.6f;

        /// <summary>
        /// comboStates, comboDurations, comboHits, comboDamages and comboLunges are parallel: each
        /// has four entries, and index i of one belongs with index i of the others, so an entry
        /// added to one must be added to all.
        /// </summary>
        public static readonly string[] comboStates = { "Kusanagi1", "Kusanagi2", "Kusanagi3", "KusanagiFinisher" };
        public static readonly float[] comboDurations = { 0.55f, 0.65f, 0.65f, 0.9f };
        public static readonly float[] comboHits = { 0.4f, 0.4f, 0.4f, 0.45f };
        public static readonly float[] comboDamages = { 1.6f, 1.6f, 2f, 3.5f };
        public static readonly float[] comboLunges = { 2f, 2f, 2.5f, 3f };
        /// <summary>
        /// armsDamages and armsDurations pair the same way with three entries each, the same count
        /// as slashStates.
        /// </summary>
        public static readonly float[] armsDamages = { 2f, 3f, 2.5f };
        public static readonly float[] armsDurations = { 0.7f, 0.7f, 0.9f };
        /// <summary>
        /// Two values, in falling order: 0.66, then 0.33.
        /// </summary>
        public static readonly float[] indraAt = { 0.66f, 0.33f };
        public static readonly string[] slashStates = { "SusSlash1", "SusSlash2", "SusSlash3" };
        /// <summary>
        /// The arms values are set apart from the arrays above them but share the arms prefix with
        /// armsDamages and armsDurations.
        /// </summary>
        public const float armsCooldown = 15f;
        public const float armsWarning = 0.7f;
        public const float armsRadius = 11f;
        public const float armsHalfAngle = 75f;

        public const float chidoriCooldown = 12f;
        public const float chidoriWindup = 0.8f;
        public const float chidoriSpeed = 80f;
        public const float chidoriRadius = 5f;
        public const float chidoriDamage = 4f;
        public const float swapCooldown = 16f;
        public const float swapWarning = 0.8f;
        public const float swapRadius = 7f;
        public const float swapDamage = 3.5f;
        /// <summary>
        /// swapMinDistance (15) is more than twice swapRadius (7).
        /// </summary>
        public const float swapMinDistance = 15f;
    }
}
