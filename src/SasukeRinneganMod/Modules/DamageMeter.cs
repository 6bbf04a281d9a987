using System;
using System.Collections.Generic;
using System.Text;
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Modules
{
    // A per-stage tally of the damage dealt by the watched bodies, split by the tag of each hit, written
    // to the log when the stage ends.
    public static class DamageMeter
    {
        // The label of a hit's source, or null for a plain hit.
        public static Func<DamageInfo, string> tag;
        // Extra lines for the stage's report; read (and so reset) once per report.
        public static Func<string> stageNote;

        private const string plain = "skills";

        private static string title;
        private static Func<CharacterBody, bool> filter;
        private static readonly Dictionary<string, float> dealt = new Dictionary<string, float>();
        private static readonly Dictionary<string, int> hits = new Dictionary<string, int>();
        private static float startedAt;
        private static bool hooked;

        public static void Init(string meterTitle, Func<CharacterBody, bool> bodyFilter)
        {
            title = meterTitle;
            filter = bodyFilter;
            if (hooked) return;
            hooked = true;

            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            Stage.onServerStageBegin += stage => Clear();
            Stage.onServerStageComplete += stage => Report();
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            if (report == null || report.damageInfo == null || filter == null || !report.attackerBody || !filter(report.attackerBody)) return;
            string label = (tag != null ? tag(report.damageInfo) : null) ?? plain;
            dealt.TryGetValue(label, out float sum);
            dealt[label] = sum + report.damageDealt;
            hits.TryGetValue(label, out int count);
            hits[label] = count + 1;
        }

        // Writes the stage so far as a report and starts counting anew.
        private static void Report()
        {
            float total = 0f;
            foreach (float sum in dealt.Values) total += sum;
            float seconds = Mathf.Max(1f, Time.time - startedAt);

            StringBuilder text = new StringBuilder();
            text.Append($"{title}: {total:0} damage in {seconds:0} s ({total / seconds:0.0} per second);");
            List<string> labels = new List<string>(dealt.Keys);
            labels.Sort((a, b) => dealt[b].CompareTo(dealt[a]));
            foreach (string label in labels)
            {
                text.Append($"\n    {label}: {dealt[label]:0} in {hits[label]} hits ({100f * dealt[label] / Mathf.Max(1f, total):0}%);");
            }
            if (stageNote != null) text.Append(stageNote());

            Log.Info(text.ToString());
            Clear();
        }

        private static void Clear()
        {
            dealt.Clear();
            hits.Clear();
            startedAt = Time.time;
        }
    }
}
