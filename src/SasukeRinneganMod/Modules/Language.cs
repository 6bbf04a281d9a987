using R2API;

namespace SasukeRinneganMod.Modules
{
    // Language tokens, through R2API's language registry: English by default, or the given locale code.
    public static class Language
    {
        public static void Add(string token, string text)
        {
            LanguageAPI.Add(token, text);
        }

        public static void Add(string token, string text, string language)
        {
            LanguageAPI.Add(token, text, language);
        }
    }
}
