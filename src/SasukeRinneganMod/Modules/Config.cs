using BepInEx.Configuration;

namespace SasukeRinneganMod.Modules
{
    // The mod's config file: the plugin hands in its own before the character loads.
    public static class Config
    {
        public static ConfigFile MyConfig;

        // Binds an entry in the config file. The options-menu entry only exists when an options mod is
        // installed; without one the file is the only place to change it.
        public static ConfigEntry<T> BindAndOptions<T>(string section, string key, T defaultValue, string description)
        {
            return MyConfig.Bind(section, key, defaultValue, description);
        }
    }
}
