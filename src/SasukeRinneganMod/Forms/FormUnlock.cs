using System.Collections.Generic;
using RoR2;

namespace SasukeRinneganMod.Forms
{
    // The form's unlock: per run and per player, every Ogi cast must come with the gauge full, and none
    // during the Mithrix fight. Met when Mithrix dies for the last time.
    public static class FormUnlock
    {
        private class Record
        {
            public int casts;
            public bool spoiled;
        }

        private static readonly Dictionary<CharacterMaster, Record> records = new Dictionary<CharacterMaster, Record>();

        public static void Init()
        {
            Run.onRunStartGlobal += run => records.Clear();
        }

        // Every Ogi cast, on the server (OgiGauge.SpendAll).
        internal static void Cast(CharacterBody body, bool full)
        {
            if (!body || !body.master) return;
            if (!records.TryGetValue(body.master, out Record record)) records[body.master] = record = new Record();
            record.casts++;
            if (!full || MithrixFight()) record.spoiled = true;
        }

        // The final phase's death, and this user cast the Ogi this run, only ever full and never in the fight.
        public static bool Met(DamageReport report, NetworkUser user)
        {
            if (report == null || !report.victimBody || !user || !user.master) return false;
            if (BodyCatalog.GetBodyName(report.victimBody.bodyIndex) != "BrotherHurtBody") return false;
            return records.TryGetValue(user.master, out Record record) && record.casts > 0 && !record.spoiled;
        }

        // Mithrix stands in any of his phases.
        private static bool MithrixFight()
        {
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                string name = body && body.healthComponent && body.healthComponent.alive ? BodyCatalog.GetBodyName(body.bodyIndex) : null;
                if (name != null && name.StartsWith("Brother")) return true;
            }
            return false;
        }
    }
}
