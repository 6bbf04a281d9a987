using BepInEx.Logging;

namespace SasukeRinneganMod
{
    // The mod's log: a thin wrapper over the plugin's BepInEx log source, which the plugin hands in on load.
    public static class Log
    {
        private static ManualLogSource source;

        public static void Init(ManualLogSource logSource)
        {
            source = logSource;
        }

        // Lines logged before the plugin set the source are dropped.
        public static void Info(string text) => source?.LogInfo(text);

        public static void Warning(string text) => source?.LogWarning(text);

        public static void Error(string text) => source?.LogError(text);

        public static void ErrorAssetBundle(string asset, string bundle) => Error($"failed to load asset {asset} from bundle {bundle}");
    }
}
