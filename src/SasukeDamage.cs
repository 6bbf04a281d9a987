/*
 * Reserves six modded damage types and wraps DamageAPI around them. Skills use the Mark methods to
 * stamp an attack with its source, and hit handlers use the Is methods to test for it. Init must
 * run before any Mark or Is call, because the fields hold no reserved type until then. Mark
 * overloads exist only for the attack classes listed for each source. Tag maps a damage info back
 * to a display label.
 */
using R2API;
using RoR2;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    // Modded damage types that tag where a hit came from, so listeners can
    // read the damage rather than the attacker.
    public static class SasukeDamage
    {
        public static DamageAPI.ModdedDamageType current;

        public static DamageAPI.ModdedDamageType arm;

        public static DamageAPI.ModdedDamageType ogi;

        public static DamageAPI.ModdedDamageType amaterasu;

        public static DamageAPI.ModdedDamageType burn;

        public static DamageAPI.ModdedDamageType perfect;

        public static void Init()
        {
            // Each call reserves a new type; the order here only decides which field receives
            // which type.
            current = DamageAPI.ReserveDamageType();
            arm = DamageAPI.ReserveDamageType();
            ogi = DamageAPI.ReserveDamageType();
            amaterasu = DamageAPI.ReserveDamageType();
            burn = DamageAPI.ReserveDamageType();
            perfect = DamageAPI.ReserveDamageType();
        }

        /// <summary>
        /// There is one overload per attack class, since DamageAPI takes each attack class as a
        /// separate argument type.
        /// </summary>
        public static void MarkCurrent(OverlapAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, current);
        }

        public static void MarkCurrent(BlastAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, current);
        }

        public static void MarkArm(BlastAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, arm);
        }

        public static void MarkOgi(BlastAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, ogi);
        }

        public static void MarkAmaterasu(OverlapAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, amaterasu);
        }

        public static void MarkAmaterasu(BlastAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, amaterasu);
        }

        public static void MarkAmaterasu(BulletAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, amaterasu);
        }

        public static void MarkPerfect(OverlapAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, perfect);
        }

        public static void MarkPerfect(BlastAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, perfect);
        }

        public static void MarkPerfect(BulletAttack attack)
        {
            DamageAPI.AddModdedDamageType(attack, perfect);
        }

        /// <summary>
        /// A null damage info counts as untagged, so every Is check returns false for it.
        /// </summary>
        public static bool IsCurrent(DamageInfo damageInfo)
        {
            return damageInfo != null && damageInfo.HasModdedDamageType(current);
        }

        public static bool IsArm(DamageInfo damageInfo)
        {
            return damageInfo != null && damageInfo.HasModdedDamageType(arm);
        }

        public static bool IsOgi(DamageInfo damageInfo)
        {
            return damageInfo != null && damageInfo.HasModdedDamageType(ogi);
        }

        public static bool IsAmaterasu(DamageInfo damageInfo)
        {
            return damageInfo != null && damageInfo.HasModdedDamageType(amaterasu);
        }

        public static bool IsBurn(DamageInfo damageInfo)
        {
            return damageInfo != null && damageInfo.HasModdedDamageType(burn);
        }

        // A display name for the hit's source, or null for untagged hits.
        public static string Tag(DamageInfo damageInfo)
        {
            // The checks run in priority order, so a hit tagged with both arm and Amaterasu is
            // reported as Susanoo.
            if (IsArm(damageInfo))
            {
                return "Susanoo";
            }
            if (IsOgi(damageInfo))
            {
                return "Indra arrow";
            }
            // Burn and Amaterasu share one label.
            if (IsBurn(damageInfo) || IsAmaterasu(damageInfo))
            {
                return "Amaterasu";
            }

            // Current and perfect have no label, so they fall through to null just like untagged
            // hits.
            return null;
        }
    }
}
