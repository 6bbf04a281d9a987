/*
 * Ignite adds the component on first contact and afterwards only refreshes the attacker and end
 * time. The server's FixedUpdate deals the ticks and destroys the component once the burn expires
 * or either body is gone. OnDestroy then takes off the buff that Ignite added.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Server-side burn on a victim: every half second, until six seconds after
    // the last ignite, deals a silent tick of the attacker's damage tagged with
    // the burn damage type, and shows the Amaterasu buff while it lasts.
    public class AmaterasuBurn : MonoBehaviour
    {
        private const float burnTick = SasukeStaticValues.amaterasuTickInterval;
        private const float burnFor = SasukeStaticValues.amaterasuDuration;
        /// <summary>
        /// Each tick scales with the attacker's current damage: an attacker with 12 damage burns
        /// for 4.8 per tick.
        /// </summary>
        private const float tickCoefficient = 0.4f;

        private CharacterBody victim;
        private CharacterBody attacker;
        private float until;
        private float nextTick;
        private bool lit;

        public static void Ignite(CharacterBody victim, CharacterBody attacker)
        {
            if (!NetworkServer.active || !victim || !attacker
                    || !victim.healthComponent || !victim.healthComponent.alive)
            {
                return;
            }
            AmaterasuBurn burn = victim.GetComponent<AmaterasuBurn>();
            if (!burn)
            {
                burn = victim.gameObject.AddComponent<AmaterasuBurn>();
                burn.victim = victim;
                // nextTick is set only when the component is created, so a re-ignite keeps the
                // running tick rhythm instead of delaying the next tick.
                burn.nextTick = Time.fixedTime + burnTick;
            }
            burn.attacker = attacker;
            // Each re-ignite pushes the end time forward and credits later ticks to the newest
            // attacker.
            burn.until = Time.fixedTime + burnFor;
            // lit makes sure the buff is added once, however often the burn is refreshed.
            if (!burn.lit && SasukeBuffs.amaterasuBuff)
            {
                burn.lit = true;
                victim.AddBuff(SasukeBuffs.amaterasuBuff);
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            if (!victim || !attacker || !victim.healthComponent || !victim.healthComponent.alive
                    || Time.fixedTime > until)
            {
                // Destroying the component runs OnDestroy, which removes the buff.
                Destroy(this);
                return;
            }
            if (Time.fixedTime < nextTick)
            {
                return;
            }
            // Advancing from nextTick rather than the current time keeps ticks on a fixed grid,
            // and a late frame catches up by at most one tick per FixedUpdate.
            nextTick += burnTick;
            DamageInfo info = new DamageInfo
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                damage = tickCoefficient * attacker.damage,
                crit = attacker.RollCrit(),
                position = victim.corePosition,
                force = Vector3.zero,
                procCoefficient = 0f,
                damageType = DamageType.Silent,
                damageColorIndex = DamageColorIndex.Void,
                inflictedHurtbox = victim.mainHurtBox,
            };
            DamageAPI.AddModdedDamageType(info, SasukeDamage.burn);
            victim.healthComponent.TakeDamage(info);
        }

        private void OnDestroy()
        {
            if (NetworkServer.active && lit && victim && SasukeBuffs.amaterasuBuff
                    && victim.HasBuff(SasukeBuffs.amaterasuBuff))
            {
                victim.RemoveBuff(SasukeBuffs.amaterasuBuff);
            }
        }
    }
}
