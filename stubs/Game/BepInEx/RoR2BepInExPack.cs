// Stand-in for RoR2BepInExPack's asset keys: the addressable keys of the vanilla assets the mod loads.
namespace RoR2BepInExPack
{
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_Bandit2
        {
            public const string Bandit2ShivProjectile_prefab = "RoR2/Base/Bandit2/Bandit2ShivProjectile.prefab";
        }

        public static class RoR2_Base_Grandparent
        {
            public const string GrandparentBoulderGhost_prefab = "RoR2/Base/Grandparent/GrandparentBoulderGhost.prefab";
        }
    }
}
