/*
 * Holds the numeric tuning for the form as compile-time constants and read-only arrays: entry and
 * drain, camera, flight, the slash combo, the wave, the grab-and-blast move, the rush and the
 * meteors. The rush and meteor entries are read by PerfectRush, PerfectMeteorCast,
 * PerfectMeteorBarrage and PerfectMeteorShot.
 */
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using SasukeRinneganMod.Forms;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Overlays;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo {
    public static class PerfectStaticValues {
        public const float enterThreshold = 25f;
        public const float drainPerSecond = 5f;
        public const float armor = 60f;
        public const float moveSpeedBonus = 0.20f;
        public const float enterDuration = 1.10f;
        public const float exitDuration = 0.45f;
        public const float cameraDepth = -16f;
        public const float cameraHeight = 1.6f;
        public const float cameraPivot = 3.4f;
        public const float leftoverPerPoint = 0.10f;
        public const float exhaustedDuration = 8f;
        public const float manifestationBonus = 0.03f;
        public const float flightHoldTime = 0.2f;
        public const float flightSpeedCoefficient = 1.35f;
        public const float flightClimbCoefficient = 0.85f;
        public const float flightAcceleration = 4f;
        public const float flightPoseSpeed = 5f;
        public const float standbySpeed = 1.5f;
        public const float slashPushForce = 1400f;
        public const float slashBoltDamage = 0.9f;
        // How many bolts the slash can send off its blade at once.
        public const int slashBoltsMax = 3;
        public const float waveSpeed = 70f;
        public const float waveRange = 40f;
        public const float waveWidth = 8f;
        public const float waveDamage = 4.5f;
        public const float takeCooldown = 7f;
        public const float takeGatherMin = 0.4f;
        public const float takeGatherMax = 1.2f;
        public const float takeMoveShare = 0.45f;
        public const float takeSeekRange = 60f;
        public const float takeSeekAngle = 9f;
        public const float takeRushMin = 24f;
        public const float takeRushMax = 38f;
        public const float takeRushSpeed = 85f;
        public const float takeRushDamage = 3f;
        public const float takeStrikeDuration = 0.85f;
        public const float takeStrikeAt = 0.3f;
        public const float takeBlastDamageMin = 8f;
        public const float takeBlastDamageMax = 16f;
        public const float takeBlastRadiusMin = 9f;
        public const float takeBlastRadiusMax = 13f;
        public const float takeChidoriScale = 5.5f;
        public const float rushCooldown = 5f;
        public const int rushCharges = 2;
        /// <summary>
        /// Together with the fixed dash speed of 70, this gives 70 × 0.4 = 28 units, equal to
        /// rushDistance.
        /// </summary>
        public const float rushDuration = 0.4f;
        public const float rushDistance = 28f;
        /// <summary>
        /// Multiplied by the damage stat for the dash's overlap attack; each bolt adds
        /// rushBoltDamage on top.
        /// </summary>
        public const float rushDamage = 3.5f;
        public const float rushBoltDamage = 1f;
        public const float meteorCooldown = 14f;
        /// <summary>
        /// Length of the cast state only; the barrage it starts runs on past it.
        /// </summary>
        public const float meteorCast = 0.9f;
        public const float meteorReach = 120f;
        /// <summary>
        /// Radius around the mark within which Pick looks for a target, measured to each body's
        /// surface rather than its core.
        /// </summary>
        public const float meteorZone = 20f;
        /// <summary>
        /// Together with the next two values, this fixes the schedule at 0.3 + 0.5·k s for k from 0
        /// to 8, ending at 4.3 s.
        /// </summary>
        public const int meteorCount = 9;
        public const float meteorInterval = 0.5f;
        public const float meteorFirstAt = 0.3f;
        /// <summary>
        /// Height above the mark at which a rock appears; meteorBack sets how far behind it along
        /// the flattened aim.
        /// </summary>
        public const float meteorHeight = 60f;
        public const float meteorBack = 18f;
        public const float meteorSpeed = 70f;
        /// <summary>
        /// Degrees per second that a rock may turn toward its mark.
        /// </summary>
        public const float meteorTurn = 220f;
        public const float meteorSize = 6.4f;
        /// <summary>
        /// Travels in the projectile's force field and becomes the burst radius, with a floor of 4.
        /// </summary>
        public const float meteorRadius = 11f;
        public const float meteorDamage = 4.5f;
        /// <summary>
        /// One entry per slash of the three-step combo.
        /// </summary>
        public static readonly float[] slashDurations = { .7f, 1f, .95f };
        /// <summary>
        /// Inner arrays of slashStarts, slashEnds and slashDamage line up index by index. The
        /// second slash has two windows, .14–.22 and .38–.48, each dealing 2.6.
        /// </summary>
        public static readonly float[][] slashStarts = { new[] { .2f }, new[] { .14f, .38f }, new[] { .28f } };
        public static readonly float[][] slashEnds = { new[] { .32f }, new[] { .22f, .48f }, new[] { .4f } };
        public static readonly float[][] slashDamage = { new[] { 3.4f }, new[] { 2.6f, 2.6f }, new[] { 3.2f } };
        public static readonly float[] slashEarlyExits = { .5f, 0.62f, 0.66f };
        /// <summary>
        /// The airborne variants give each of their three slashes a single window.
        /// </summary>
        public static readonly float[] airSlashDurations = { 0.8f, 0.8f, 0.85f };
        public static readonly float[][] airSlashStarts = { new[] { 0.42f }, new[] { 0.40f }, new[] { 0.42f } };
        public static readonly float[][] airSlashEnds = { new[] { 0.56f }, new[] { 0.54f }, new[] { 0.60f } };
    }
}
