/*
 * Defines the mastery achievement for SasukeRinneganBody at difficulty coefficient 3, plus the
 * unlockable it grants. Unlockable creates the UnlockableDef on first use and caches it. On that
 * first call it also registers the achievement's name and description in English and in two
 * Spanish locales.
 */
using SasukeRinneganMod.Modules.Achievements;
using RoR2;
using SasukeRinneganMod.Modules;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    // The mastery achievement that unlocks the skin.
    [RegisterAchievement("QuaneniaSasukeRinneganClearGameMonsoon", "Skins.Quanenia.SasukeRinnegan.Mastery", null, 10u, null)]
    public class SasukeMastery : BaseMasteryAchievement
    {
        /// <summary>
        /// These constants must stay equal to the strings in the attribute above.
        /// </summary>
        public const string identifier = "QuaneniaSasukeRinneganClearGameMonsoon";
        public const string unlockableIdentifier = "Skins.Quanenia.SasukeRinnegan.Mastery";

        private static UnlockableDef unlockable;

        public override string RequiredCharacterBody => "SasukeRinneganBody";
        public override float RequiredDifficultyCoefficient => 3f;

        // Idempotent, safe to call once per skin.
        public static UnlockableDef Unlockable(string skinNameToken, Sprite icon)
        {
            // Later calls return the cached def and ignore the skin token and icon they are given,
            // so only the first caller's values are ever used.
            if (unlockable)
            {
                return unlockable;
            }

            unlockable = Content.CreateAndAddUnlockbleDef(unlockableIdentifier, skinNameToken, icon);

            // The achievement strings stay under the original key.
            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            // The token is ACHIEVEMENT_ plus the identifier upper-cased with the invariant
            // culture, followed by _NAME or _DESCRIPTION.
            Modules.Language.Add(token + "_NAME", "Sasuke (Rinnegan): Mastery");
            Modules.Language.Add(token + "_DESCRIPTION", "As Sasuke (Rinnegan), beat the game or obliterate on Monsoon.");

            // Both Spanish locales receive the same translated text.
            foreach (string localized in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add(token + "_NAME", "Sasuke (Rinnegan): Maestría", localized);
                Modules.Language.Add(token + "_DESCRIPTION", "Con Sasuke (Rinnegan), completa el juego o destrúyete en Monzón.", localized);
            }

            return unlockable;
        }
    }
}
