// Stand-in for the game's language tables: tokens per locale ("en", "es-419", "es-ES", ...), current language, lookups with English fallback.
using System.Collections.Generic;

namespace RoR2
{
    public class Language
    {
        /// <summary>
        /// Tables start empty and hold only what AddToken puts in, whereas the game fills its
        /// tables from its language files.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        public static string currentLanguageName { get; set; } = "en";

        internal static void AddToken(string language, string token, string text)
        {
            if (string.IsNullOrEmpty(token)) return;
            language = string.IsNullOrEmpty(language) ? "en" : language;
            if (!tables.TryGetValue(language, out var table)) tables[language] = table = new Dictionary<string, string>();
            table[token] = text;
        }

        public static string GetString(string token) => GetString(token, currentLanguageName);

        public static string GetString(string token, string language)
        {
            if (token == null) return "";
            if (tables.TryGetValue(language ?? "en", out var t) && t.TryGetValue(token, out var s)) return s;
            if (tables.TryGetValue("en", out var en) && en.TryGetValue(token, out s)) return s;
            return token;
        }

    }
}
