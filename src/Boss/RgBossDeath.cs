/*
 * Plays the rival's death in two timed beats. OnEnter records where his feet were and whether the
 * Susanoo was up, ends the Indra Susanoo, clears casts and strips the wrapped and down buffs. At
 * deathCrack, FixedUpdate breaks the Susanoo look apart, and the server removes the Susanoo buff
 * and may leave a rock in the pool. At 2.6 seconds the body is swapped out, and the server clears
 * the other rocks and destroys the object. The removal beat waits for the crack beat, even if
 * deathCrack is longer than 2.6.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    /// <summary>The rival's death: the Susanoo breaks apart, a rock is left where he stood if that
    /// was in the pool, and then he is swapped away and removed.</summary>
    public class RgBossDeath : RgBossState
    {
        private bool wasSusanoo;
        private bool apart;
        private bool gone;
        /// <summary>
        /// Captured on entry, so the leftover rock goes where he died even if the body moves
        /// afterwards.
        /// </summary>
        private Vector3 feet;
        private RgRock left;

        public override void OnEnter()
        {
            base.OnEnter();
            feet = characterBody.footPosition;
            // A snapshot taken at death, so both beats agree on whether the Susanoo was up.
            wasSusanoo = Susanoo;
            Play(wasSusanoo ? "SusCast" : "Land", RinneganBossValues.deathCrack, 0.05f, "Land");
            Say(SasukeVoiceLines.Death, 1f, true);
            IndraSusanoo.End(gameObject, 0.3f);
            SasukeCast.Get(gameObject).Clear();
            if (NetworkServer.active)
            {
                RinneganBoss.Set(characterBody, RinneganBoss.wrappedBuff, false);
                RinneganBoss.Set(characterBody, RinneganBoss.downBuff, false);
            }
            if (wasSusanoo) Fx(SasukeAssets.susanooImpactEffect, characterBody.corePosition, 10f, false);
            // The motor keeps running only on the authority.
            if (characterMotor) characterMotor.enabled = isAuthority;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!apart && fixedAge >= RinneganBossValues.deathCrack)
            {
                apart = true;
                // The break effects run if the Susanoo was up at death or if the look is still
                // shown.
                if (wasSusanoo || RinneganBossLook.Shown(gameObject))
                {
                    Fx(SasukeAssets.arrowBurstEffect, characterBody.corePosition + Vector3.up * 8f, 20f, false);
                    Fx(SasukeAssets.swapEffect, characterBody.corePosition + Vector3.up * 8f, 10f, false);
                    RinneganBossLook.ShowNow(gameObject, false);
                    if (NetworkServer.active)
                    {
                        RinneganBoss.Set(characterBody, RinneganBoss.susanooBuff, false);
                        KizunaArena arena = KizunaArena.current;
                        // A rock is left only when the death spot lies in the pool within a 5-unit
                        // margin. Otherwise left stays null.
                        if (arena != null && arena.InPool(feet, 5f))
                            left = RgRock.Spawn(true, feet, 6f, 10);
                    }
                    Util.PlaySound(SasukeSounds.susanooHit, gameObject);
                }
                Play("Land", 0.5f, 0.05f, "BufferEmpty");
            }
            // Requires apart, so removal never happens before the crack beat has run.
            if (apart && !gone && fixedAge >= 2.6f)
            {
                gone = true;
                Swapped(characterBody.footPosition, 4f);
                Util.PlaySound(SasukeSounds.swap, gameObject);
                if (NetworkServer.active)
                {
                    // Rocks are cleared before the body is destroyed, on the server only; the one
                    // left where he died stays for its own time.
                    RgRock.ClearAll(left);
                    Destroy(gameObject);
                }
            }
        }
        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
    }
}
