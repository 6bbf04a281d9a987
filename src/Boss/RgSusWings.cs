using System.Collections.Generic;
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
    // ---- the reward -------------------------------------------------------

    /// <summary>wrapped, then breaking out - the Wings. While wrapped he carries the wrapped buff; the warning spreads to the whole
    /// pool, then he bursts outward with bolts around him and the water under everyone on the island strikes and slows them.
    /// He kneels last</summary>
    public class RgSusWings : RgSusState
    {
        bool lit, burst;
        public override void OnEnter()
        {
            base.OnEnter();
            Play("SusChidoriHold", 3.4f, 0.1f, "SusCast");
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
            Say(SasukeVoiceLines.Susanoo, 0.8f, false);
            if (NetworkServer.active)
            {
                // Cleared in Burst and again in OnExit, so an interruption cannot leave the buff
                // on.
                RinneganBoss.Set(characterBody, RinneganBoss.wrappedBuff, true);
                RgVfx.Warn(RgVfx.Shape.Circle, characterBody.footPosition, Forward, RinneganBossValues.wingsRadius, RinneganBossValues.wingsClosed, RgVfx.storm);
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            // The 1.2 s pool warning starts at 1.8 s and ends at 3.0 s, the burst tick.
            if (!lit && fixedAge >= 1.8f)
            {
                lit = true;
                var arena = KizunaArena.current;
                if (NetworkServer.active && arena != null && arena.poolRadius > 0f)
                    RgVfx.Warn(RgVfx.Shape.Circle, arena.pool, Vector3.forward, arena.poolRadius, RinneganBossValues.wingsWaterWarning, RgVfx.storm);
                Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
            }
            if (!burst && fixedAge >= RinneganBossValues.wingsClosed)
            {
                burst = true;
                Burst();
            }
            // Kneels from 3.6 s, 0.6 s after the burst.
            if (fixedAge >= 3.6f) KneelAfter();
        }

        void Burst()
        {
            var at = characterBody.footPosition;
            Fx(SasukeAssets.blackChidoriBurstEffect, Chest, 12f, false);   // he breaks out of the wings outward - the burst is him
            // the lightning comes from the sky, in a ring around him
            for (var i = 0; i < 8; i++) PerfectSusanoo.PerfectFx.SkyBolt(RgStrike.Ground(at + Quaternion.AngleAxis(45f * i, Vector3.up) * Vector3.forward * RinneganBossValues.wingsRadius * 0.7f, 6f, 12f), 35f, 1.2f);
            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
            Util.PlaySound(SasukeSounds.arrowBurst, gameObject);
            RgStrike.Shake(at, 4f, 0.6f, 150f);
            // Effects and sound run on every peer. Damage and the buff change run only on the
            // server.
            if (!NetworkServer.active) return;
            RinneganBoss.Set(characterBody, RinneganBoss.wrappedBuff, false);
            RgStrike.Blast(characterBody, at, RinneganBossValues.wingsRadius, RinneganBossValues.wingsDamage, 2500f, 900f, DamageTypeCombo.GenericSpecial);
            // the water erupts under those standing in the pool (not on a rock) and slows them for 3 seconds
            var arena = KizunaArena.current;
            // Without a pool only the central blast applies.
            if (arena == null || arena.poolRadius <= 0f) return;
            var struck = new HashSet<HealthComponent>();
            // A body must be in the pool with a 2 margin, not on a rock, and have its feet within
            // 1.5 of the ground.
            RgStrike.Hit(characterBody, body => arena.InPool(body.footPosition, 2f) && !RgStrike.OnRock(body)
                                             && body.footPosition.y - RgStrike.Ground(body.footPosition, 0.5f, 12f).y < 1.5f,
                         RinneganBossValues.waterDamage, null, DamageTypeCombo.GenericSpecial, 0.5f, struck, SasukeAssets.chidoriBurstEffect);
            // The set filled by Hit decides who is slowed. The checks skip entries whose object or
            // body is gone.
            foreach (var h in struck) if (h && h.body) h.body.AddTimedBuff(RoR2Content.Buffs.Slow50, RinneganBossValues.waterSlow);
            Log.Info($"the Rinnegan rival's wings: the water struck {struck.Count}");
        }
        public override void OnExit()
        {
            if (NetworkServer.active) RinneganBoss.Set(characterBody, RinneganBoss.wrappedBuff, false);
            Release(); base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
