// Stand-in for R2API's LanguageAPI: adds tokens to the game's per-locale token tables.
namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.AddToken("en", key, value);
        public static void Add(string key, string value, string language) => RoR2.Language.AddToken(language, key, value);
    }
}
