// Stand-in for game namespaces the mod imports but uses no type from.
namespace RoR2.Networking { internal static class NsNetworking { } }
namespace EntityStates.Huntress { internal static class NsHuntress { } }
namespace EntityStates.BeetleQueenMonster { internal static class NsBeetleQueen { } }
namespace HG { internal static class NsHG { } }
