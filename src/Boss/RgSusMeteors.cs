using System;
using EntityStates;
using HG;
using KizunaMod;
using RoR2;
using RoR2.Projectile;
using SasukeRinneganMod.Survivors.SasukeRinnegan;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    // ============================================================= susanoo ==================================
    // ---- above him --------------------------------------------------------

    /// <summary>the Chibaku - nine rocks, warned one after the other across the pool, each one flying in from above where it falls
    /// and leaving an arena rock behind. The first is put on whoever he is hunting's feet, the rest spread around their targets.
    /// He stands still and kneels afterwards</summary>
    public class RgSusMeteors : RgSusState
    {
        /// <summary>
        /// Nine rocks, and every array is indexed by the rock number.
        /// </summary>
        bool[] warned, landed;
        Vector3[] points;
        CharacterBody[] aims;
        public override void OnEnter()
        {
            base.OnEnter();
            warned = new bool[RinneganBossValues.meteorsCount]; landed = new bool[RinneganBossValues.meteorsCount]; points = new Vector3[RinneganBossValues.meteorsCount]; aims = new CharacterBody[RinneganBossValues.meteorsCount];
            Play("SusSpread", 3.45f, 0.1f, "SusCast");
            Util.PlaySound(SasukeSounds.chibakuCast, gameObject);
            Say(SasukeVoiceLines.ChibakuTensei);
            RinneganEye.Flare(gameObject, 3.45f);
            if (!NetworkServer.active) return;
            // the rocks are shared out over his foes in turn
            var foes = RgStrike.Foes(Team);
            // Dealt round-robin: with two foes the first gets rocks 0, 2, 4, 6 and 8. With none,
            // every aim is null and the rocks fall 30 in front of him.
            for (var i = 0; i < RinneganBossValues.meteorsCount; i++) aims[i] = foes.Count > 0 ? foes[i % foes.Count] : null;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            for (var i = 0; i < RinneganBossValues.meteorsCount; i++)
            {
                // Warnings at 0, 0.25 and on up to 2.0 s. Each lands 1.2 s later, the last at 3.2
                // s, before the kneel at 3.7 s.
                var at = i * RinneganBossValues.meteorsEvery;    // one every quarter second
                if (!warned[i] && fixedAge >= at)
                {
                    warned[i] = true;
                    if (NetworkServer.active)
                    {
                        var onto = aims[i] ? aims[i].footPosition : characterBody.footPosition + Forward * 30f;
                        // Zero offset only for rock 0 with a live target. The rest sit at i * 40
                        // degrees, plus or minus 15, between 12 and 28 out.
                        var around = i == 0 && aims[i]
                            ? Vector3.zero
                            : UnityEngine.Quaternion.AngleAxis(i * 360f / RinneganBossValues.meteorsCount + UnityEngine.Random.Range(-15f, 15f), Vector3.up) * Vector3.forward * UnityEngine.Random.Range(12f, 28f);    // the first is put ON them, the rest spread
                        points[i] = RgSusRush.SusInPool(onto + around);   // pinned to the island, so none falls over the rim
                        RgVfx.Warn(RgVfx.Shape.Circle, points[i], Vector3.forward, RinneganBossValues.meteorsRadius, RinneganBossValues.meteorsWarning, RgVfx.red);
                        // starts high and off to the side, so the fall reads
                        var high = points[i] + Vector3.up * 70f + Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up) * Vector3.forward * 25f;
                        // The 1.2 s flight matches the warning and the landing delay.
                        RgVfx.Fly(RgVfx.Look.Rock, high, points[i] + Vector3.up * 2f, RinneganBossValues.meteorsWarning, 6.4f, 0f);
                    }
                }
                // warned is set on every peer, so clients still play the landing sound on time.
                if (warned[i] && !landed[i] && fixedAge >= at + RinneganBossValues.meteorsWarning)
                {
                    landed[i] = true;
                    Util.PlaySound(SasukeSounds.susanooHit, gameObject);
                    if (NetworkServer.active)
                    {
                        RgStrike.Blast(characterBody, points[i], RinneganBossValues.meteorsRadius, RinneganBossValues.meteorsDamage, 1500f, 700f, DamageTypeCombo.GenericSpecial);
                        if (PerfectSusanoo.PerfectContent.meteorCrashEffect) EffectManager.SpawnEffect(PerfectSusanoo.PerfectContent.meteorCrashEffect, new EffectData { origin = points[i], scale = 6f }, true);
                        RgRock.Spawn(true, points[i], RinneganBossValues.isleLife, RinneganBossValues.islesMost);
                    }
                }
            }
            if (fixedAge >= 3.7f) KneelAfter();
        }
        public override void OnExit() { Release(); base.OnExit(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
