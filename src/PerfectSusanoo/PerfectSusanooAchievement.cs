/*
 * An achievement that only counts while the required body is played. While it is, server-side
 * tracking is switched on: each character death goes to FormUnlock.Met with this achievement's
 * network user, and the achievement is granted when that returns true. Tokens separately registers
 * its name and description in English and two Spanish locales.
 */
using RoR2;
using RoR2.Achievements;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo
{
    // Unlock for the full Susanoo: beating Mithrix in a run where the Ōgi was only cast with the
    // gauge full, and never cast during the fight itself. The check lives in FormUnlock.
    [RegisterAchievement(identifier, unlockableIdentifier, null, 3u, typeof(PerfectSusanooAchievement.ServerAchievement))]
    public class PerfectSusanooAchievement : BaseAchievement
    {
        public const string identifier = "QuaneniaSasukeRinneganPerfect";
        /// <summary>
        /// Must equal the identifier PerfectContent gives its UnlockableDef, or granting this would
        /// unlock nothing.
        /// </summary>
        public const string unlockableIdentifier = "Skills.Quanenia.SasukeRinnegan.Perfect";

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            // The body is looked up by name; a body under any other name never meets the
            // requirement.
            return BodyCatalog.FindBodyIndex("SasukeRinneganBody");
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            // Turning on server tracking installs ServerAchievement, which starts listening for
            // deaths.
            SetServerTracked(true);
        }

        public override void OnBodyRequirementBroken()
        {
            // Tracking is dropped before the base call, the reverse of the order on meeting the
            // requirement.
            SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        private class ServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                // Subscribed on install and removed on uninstall, so a death is only checked while
                // tracking is on.
                GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            }

            public override void OnUninstall()
            {
                GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeath;
                base.OnUninstall();
            }

            private void OnCharacterDeath(DamageReport report)
            {
                // The whole unlock condition is decided by FormUnlock.Met; any death that fails it
                // is simply ignored.
                if (Forms.FormUnlock.Met(report, networkUser))
                {
                    Grant();
                }
            }
        }

        // ------------------------------------------------------------------ tokens

        public static void Tokens()
        {
            // The token becomes ACHIEVEMENT_QUANENIASASUKERINNEGANPERFECT, with _NAME and
            // _DESCRIPTION added after it.
            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            // Given no language argument, these are the default English strings.
            Modules.Language.Add(token + "_NAME", "Sasuke (Rinnegan): Perfect Susanoo");
            Modules.Language.Add(token + "_DESCRIPTION",
                "As Sasuke (Rinnegan), defeat Mithrix in a run where you only cast your Ōgi with the gauge completely full. During the Mithrix fight itself, don't cast it at all.");

            // Both Spanish locales get the same text.
            foreach (string language in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add(token + "_NAME", "Sasuke (Rinnegan): Susanoo perfecto", language);
                Modules.Language.Add(token + "_DESCRIPTION",
                    "Con Sasuke (Rinnegan), derrota a Mithrix en una partida en la que solo lances tu Ōgi con la barra completamente llena. Durante la pelea contra Mithrix, no lo lances ninguna vez.",
                    language);
            }
        }
    }
}
