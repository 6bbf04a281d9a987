using System;
using System.Collections.Generic;
using System.Text;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Modules
{
    // A row of pips under the health bar of the registered bodies, with a count of points beside it.
    public static class PipHud
    {
        public class Source
        {
            public string bodyName;
            public int pips;
            public Func<CharacterBody, int> filled;
            public Func<CharacterBody, int> points;
            public Color color;
        }

        private static readonly List<Source> sources = new List<Source>();

        public static void Register(Source source)
        {
            if (source != null && !sources.Contains(source)) sources.Add(source);
        }

        // The source for this body, or null when it has no pips.
        private static Source SourceOf(CharacterBody body)
        {
            if (!body) return null;
            foreach (Source source in sources)
                if (body.bodyIndex != BodyIndex.None && body.bodyIndex == BodyCatalog.FindBodyIndex(source.bodyName)) return source;
            return null;
        }

        // The row as the HUD shows it, e.g. "●●●○○○ ×2", or "" for a body with no pips.
        public static string Text(CharacterBody body)
        {
            Source source = SourceOf(body);
            if (source == null) return "";
            int filled = source.filled != null ? Mathf.Clamp(source.filled(body), 0, source.pips) : 0;
            int points = source.points != null ? source.points(body) : 0;

            StringBuilder row = new StringBuilder();
            for (int i = 0; i < source.pips; i++) row.Append(i < filled ? '●' : '○');
            if (points > 0) row.Append(" ×").Append(points);
            return row.ToString();
        }
    }
}
