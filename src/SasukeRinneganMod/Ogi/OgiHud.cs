using RoR2;
using SasukeRinneganMod.Forms;

namespace SasukeRinneganMod.Ogi
{
    // The gauge display. The host has no screen, so the HUD is a line of text per body that it prints.
    public static class OgiHud
    {
        private static bool installed;

        public static void Init()
        {
            installed = true;
        }

        // e.g. "Ogi: Indra's Arrow 62/100 READY [X]"; null for a body without an Ogi.
        public static string Text(CharacterBody body)
        {
            OgiDefinition ogi = OgiController.Of(body);
            if (!installed || ogi == null) return null;

            // With the form chosen the gauge feeds the form instead.
            FormDefinition form = FormController.Chosen(body) ? FormController.DefinitionOf(body) : null;
            int gauge = OgiController.Gauge(body);
            float threshold = form != null ? form.enterThreshold : ogi.castThreshold;

            string text = RoR2.Language.GetString(form != null ? form.nameToken : ogi.nameToken) + " " + gauge + "/" + ogi.gaugeMax.ToString("0");
            if (form != null && FormController.Shown(body)) text += " (in form)";
            else if (gauge >= threshold) text += " READY" + (ogi.key != null ? " [" + ogi.key.Value + "]" : "");
            int level = OgiMastery.Level(body);
            if (level > 0) text += " (mastery " + level + ")";
            return text;
        }
    }
}
