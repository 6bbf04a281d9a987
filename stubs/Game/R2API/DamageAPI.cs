// Stand-in for R2API's DamageAPI: reserved modded damage types carried by attacks and copied into each DamageInfo.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Projectile;

namespace R2API
{
    public static partial class DamageAPI
    {
        public enum ModdedDamageType { }
        static int reserved;

        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)(++reserved);

        public static void AddModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType) => damageInfo?.moddedDamageTypes.Add(moddedDamageType);
        public static void AddModdedDamageType(this BlastAttack blastAttack, ModdedDamageType moddedDamageType) => blastAttack?.moddedDamageTypes.Add(moddedDamageType);
        public static void AddModdedDamageType(this OverlapAttack overlapAttack, ModdedDamageType moddedDamageType) => overlapAttack?.moddedDamageTypes.Add(moddedDamageType);
        public static void AddModdedDamageType(this BulletAttack bulletAttack, ModdedDamageType moddedDamageType) => bulletAttack?.moddedDamageTypes.Add(moddedDamageType);

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType) => damageInfo != null && damageInfo.moddedDamageTypes.Contains(moddedDamageType);

        internal static void CopyInto(HashSet<ModdedDamageType> from, DamageInfo into) { foreach (var t in from) into.moddedDamageTypes.Add(t); }
        internal static string Describe(DamageInfo damageInfo)
            => damageInfo.moddedDamageTypes.Count == 0 ? "" : " modded " + string.Join(",", damageInfo.moddedDamageTypes.Select(t => ((int)t).ToString()).OrderBy(x => x));
    }
}
