/*
 * Holds the character's tuning numbers as int and float constants plus three float arrays, grouped
 * by skill: passive Susanoo blows, Kusanagi combo, air combo, dive, Chidori and Amaterasu, swap,
 * Chibaku Tensei and the Ogi gauge. SasukeTokens reads many of them when it builds skill text. It
 * turns damage coefficients into percentages and lengths and times into metres and seconds, so
 * editing a value here also changes the shown description. Const values are copied into the code
 * that uses them when it compiles, so anything built against older values keeps them until it is
 * rebuilt.
 */
namespace SasukeRinneganMod.Survivors.SasukeRinnegan {
    public static class SasukeStaticValues {
        public const float modelScale = 1.17f;
        /// <summary>
        /// An int, so it prints as "6" in the passive text with no format.
        /// </summary>
        public const int tomoeCount = 6;
        public const float stringGap = 0.36f;

        /// <summary>
        /// Through SasukeTokens.P the passive's three blows, 1.2, 2 and 1.6, read as 120%, 200% and
        /// 160%.
        /// </summary>
        public const float armDamageCoefficient = 1.2f;
        public const float armRadius = 6f;
        public const float armReach = 4f;
        public const float armDelay = 0.22f;
        public const float slamDamageCoefficient = 2f;
        /// <summary>
        /// Formatted with 0.#, so 6.5 prints as "6.5m"; a second decimal place would be rounded
        /// away in the text.
        /// </summary>
        public const float slamRadius = 6.5f;
        public const float slamDelay = 0.3f;
        public const float bladeDamageCoefficient = 1.6f;
        public const float bladeRange = 13f;
        public const float bladeDelay = 0.1f;
        public const float susanooProcCoefficient = 1f;
        /// <summary>
        /// Formatted with 0, so 15 reads "15s"; the bonus 0.08 goes through P and reads "+8%".
        /// </summary>
        public const float manifestationLifetime = 15f;
        public const float manifestationBonus = 0.08f;
        public const float climbSpeedCoefficient = 1.25f;
        public const float climbWallDistance = 0.6f;
        public const float climbLedgeBoost = 9f;
        /// <summary>
        /// The seven combo coefficients from jab to finisher are listed in
        /// SasukeTokens.comboBlows, which gives the range shown in the Kusanagi text.
        /// </summary>
        public const float jabDamageCoefficient = 0.8f;
        /// <summary>
        /// The middle blows never appear in the text on their own; moving one below 0.8 or above
        /// 3.3 would shift the shown range.
        /// </summary>
        public const float cutDamageCoefficient = 0.85f;
        public const float sweepDamageCoefficient = 1f;
        public const float swingDamageCoefficient = 1.2f;
        public const float turnCutDamageCoefficient = 1.9f;
        public const float spinCutDamageCoefficient = 0.8f;
        public const float finisherDamageCoefficient = 3.3f;
        public const float kusanagiFinisherForce = 800f;
        public const float kusanagiFinisherKillForce = 2000f;
        public const float sheatheDelay = 0.12f;
        public const float kusanagiMoveSlow = 0.18f;
        public const float kusanagiReachBonus = 0.4f;

        public const float airSwingDamageCoefficient = 0.9f;
        public const float airCutDamageCoefficient = 1f;
        public const float airHeavyDamageCoefficient = 1.5f;
        public const float airFallSpeed = 2f;
        public const float airHoldTime = 0.6f;
        public const float airFollowRange = 10f;
        public const float airFollowAngle = 25f;
        public const float airFollowStop = 2f;
        public const float airFollowMax = 5f;
        public const float airFollowPercentTime = 0.3f;
        public const float airDiveAimAngle = 35f;

        /// <summary>
        /// Equal to finisherDamageCoefficient but a separate constant; with diveRadius it prints
        /// "330% in 5m".
        /// </summary>
        public const float diveDamageCoefficient = 3.3f;
        public const float diveRadius = 5f;
        public const float diveSpeed = 38f;
        public const float diveMaxDuration = 2.5f;

        public const float chidoriCooldown = 5f;
        /// <summary>
        /// Printed as "2 charges"; chidoriDistance 22 and entonDistance 28 print as whole metres
        /// with format 0.
        /// </summary>
        public const int chidoriCharges = 2;
        public const float chidoriTapTime = 0.2f;
        public const float chidoriReleaseDebounce = 0.05f;
        public const float chidoriGatherDuration = 0.1f;
        public const float chidoriDistance = 22f;
        public const float chidoriSpeed = 54f;
        /// <summary>
        /// Tap values: 3 and 2.5 read "300%" and "250%" over chidoriBurstRadius 4m; the hold uses 4
        /// and 5 over 7m.
        /// </summary>
        public const float chidoriDamageCoefficient = 3f;
        public const float chidoriBurstDamageCoefficient = 2.5f;
        public const float chidoriBurstRadius = 4f;
        public const float chidoriBossContactRadius = 2f;
        public const float chidoriEndDuration = 0.35f;
        public const float chidoriEndRecover = 0.12f;
        public const float entonChargeDuration = 0.6f;
        public const float entonDistance = 28f;
        public const float entonDamageCoefficient = 4f;
        public const float entonBurstDamageCoefficient = 5f;
        public const float entonBurstRadius = 7f;
        public const float entonStepRange = 50f;
        public const float entonStepAngle = 12f;
        public const float entonStepGap = 4f;
        public const float entonStepPast = 2f;
        public const float amaterasuDamagePerSecond = 0.8f;
        public const float amaterasuDuration = 6f;
        public const float amaterasuTickInterval = 0.5f;

        public const float swapCooldown = 6f;
        /// <summary>
        /// The text reads "(60m)" from swapRange, "250% in 6m" from the damage and radius, and "a
        /// 25m step" from blinkRange.
        /// </summary>
        public const int swapCharges = 2;
        public const float swapRange = 60f;
        public const float swapAngle = 12f;
        public const float blinkRange = 25f;
        public const float swapStun = 1f;
        public const float swapDamageCoefficient = 2.5f;
        public const float swapRadius = 6f;
        public const float swapBesideDistance = 3f;

        public const float chibakuCooldown = 12f;
        public const float chibakuRange = 60f;
        public const float chibakuRadius = 24f;
        public const float chibakuAimAngle = 10f;
        public const float chibakuBallEmpty = 4.5f;
        public const float chibakuBallPerEnemy = 1.4f;
        public const int chibakuBallMostEnemies = 5;
        /// <summary>
        /// Formatted with 0.#, so 3 prints "3s" and 3.5 would print "3.5s"; crushDamageCoefficient
        /// 7 with crushRadius reads "700% in 11m".
        /// </summary>
        public const float chibakuHold = 3f;
        public const float chibakuPullEffectSize = 15f;
        public const float crushDamageCoefficient = 7f;
        public const float crushRadius = 11f;
        public const float chibakuHeight = 9f;
        public const float chibakuPullTime = 0.6f;
        public const float chibakuSlow = 1.5f;
        public const float chibakuPullDamageCoefficient = 1f;
        public const float chibakuMinimumHold = 0.6f;
        /// <summary>
        /// Gauge units run from 0 to gaugeMax, so castThreshold 50 against 100 is shown as "50%" in
        /// the Ogi text.
        /// </summary>
        public const float gaugeMax = 100f;
        public const float castThreshold = 50f;
        public const float gaugePerHit = 0.5f;
        public const float gaugePerSusanooBlow = 1f;
        public const float gaugePerKill = 3f;
        public const float gaugePerEliteKill = 10f;
        public const float gaugePerBossKill = 25f;
        public const float indraDrawDuration = 1f;
        public const float indraRange = 150f;
        public const float indraArrowSpeed = 260f;
        public const float indraLineRadius = 3f;
        public const float indraLineShare = 0.5f;
        /// <summary>
        /// These are coefficients, not percentages: P turns 9 and 36 into the text's "900-3600%",
        /// and the radii print as "14-22m".
        /// </summary>
        public const float arrowDamageMin = 9f;
        public const float arrowDamageMax = 36f;
        public const float arrowRadiusMin = 14f;
        public const float arrowRadiusMax = 22f;
        public const float indraManifestationBonus = 0.08f;
        public const float indraSphereAngle = 12f;
        public const float indraSphereBonus = 0.2f;
        /// <summary>
        /// Printed with format 0 as "+100 armor" in the Ogi text.
        /// </summary>
        public const float indraArmor = 100f;
        public const float indraLinger = 0.7f;
        public const float indraBehind = 2.6f;
        public const float indraCameraDepth = -18f;
        public const float indraCameraHeight = 3.5f;
        public const float indraCameraSide = 5f;
        /// <summary>
        /// readonly fixes each array reference but not its elements, so writing an element changes
        /// it for every reader; this array and kusanagiSteps hold five entries, and airDurations
        /// holds three.
        /// </summary>
        public static readonly float[] kusanagiDurations = new[] { 0.36f, 0.6f, 0.55f, 0.45f, 0.9f };
        public static readonly float[] kusanagiSteps = new[] { 0.5f, 0.8f, 0.9f, 0.8f, 1.2f };
        public static readonly float[] airDurations = new[] { 0.45f, 0.55f, 0.5f };
    }
}
