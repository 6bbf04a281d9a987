/*
 * Registers the Perfect Susanoo's name and skill texts under shared keys, English once and Spanish
 * once per listed Spanish language code. Each text is built by string interpolation from
 * PerfectStaticValues when Init runs, so a value changed after that is not reflected until the
 * texts are added again. Values that are already percentages or seconds are printed with a number
 * format, while damage and bonus coefficients go through P to become whole percentages.
 */
using SasukeRinneganMod.Modules;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo
{
    // The Perfect Susanoo's texts: the loadout choice and its four skills, in English and Spanish.
    public static class PerfectTokens
    {
        /// <summary>
        /// Every key is this prefix plus a suffix such as NAME or PRIMARY_DESCRIPTION. The Spanish
        /// pass reuses the same suffixes, so one token has a text in each language.
        /// </summary>
        private const string prefix = "QUANENIA_SASUKERINNEGAN_PERFECT_";
        /// <summary>
        /// Each code here gets an identical copy of the Spanish texts; adding a code adds another
        /// copy.
        /// </summary>
        private static readonly string[] spanishLanguages = { "es-419", "es-ES" };

        // A coefficient as a whole percentage, e.g. 3.4 gives "340".
        private static string P(float coefficient) => (100f * coefficient).ToString("0");

        /// <summary>
        /// English is added before Spanish; neither depends on the other, and each call reads the
        /// static values again.
        /// </summary>
        public static void Init()
        {
            AddEnglish();
            AddSpanish();
        }

        private static void AddEnglish()
        {
            // English goes through the Language.Add overload without a language code; the Spanish
            // calls pass the code explicitly.
            Language.Add(prefix + "NAME", "Perfect Susanoo");
            // enterThreshold, drainPerSecond and leftoverPerPoint are printed as they stand
            // because they already hold percentages, while moveSpeedBonus and manifestationBonus
            // are coefficients and go through P. The "0" format drops fractions, so a bonus of
            // 0.333 shows as "33", and "0.#" keeps one decimal at most, in the current culture's
            // decimal separator.
            Language.Add(prefix + "DESCRIPTION",
                $"From <style=cIsUtility>{PerfectStaticValues.enterThreshold:0}%</style>, the Ogi key wraps you in the <style=cIsDamage>Perfect Susanoo</style> while the gauge drains ({PerfectStaticValues.drainPerSecond:0}% a second): <style=cIsUtility>+{PerfectStaticValues.armor:0} armor</style>, <style=cIsUtility>+{P(PerfectStaticValues.moveSpeedBonus)}% speed</style>, <style=cIsDamage>+{P(PerfectStaticValues.manifestationBonus)}% damage</style> per Manifestation, which stop fading, four new skills, and hold Jump to fly. " +
                $"Press again to leave: each {PerfectStaticValues.leftoverPerPoint:0.#}% left becomes a Manifestation. Running it dry leaves you spent for {PerfectStaticValues.exhaustedDuration:0}s.");

            Language.Add(prefix + "PRIMARY_NAME", "Susanoo Sword");
            // slashDamage is read as a jagged array, taking the first entry of swings 0, 1 and 2.
            // It must have at least three rows, each with at least one entry, or Init throws while
            // indexing.
            Language.Add(prefix + "PRIMARY_DESCRIPTION",
                $"Three swings of the Susanoo's sword: <style=cIsDamage>{P(PerfectStaticValues.slashDamage[0][0])}%</style>, <style=cIsDamage>2x{P(PerfectStaticValues.slashDamage[1][0])}%</style> and <style=cIsDamage>{P(PerfectStaticValues.slashDamage[2][0])}%</style>. " +
                $"The first two call a bolt onto up to {PerfectStaticValues.slashBoltsMax} enemies they cleave (<style=cIsDamage>{P(PerfectStaticValues.slashBoltDamage)}%</style>); the last sends <style=cIsDamage>black flames</style> {PerfectStaticValues.waveRange:0}m along the ground for <style=cIsDamage>{P(PerfectStaticValues.waveDamage)}%</style>, and they <style=cIsDamage>burn</style>.");

            Language.Add(prefix + "SECONDARY_NAME", "Takemikazuchi");
            // Each range is printed as its min and max values joined by a dash, so the gather
            // times keep one decimal while the rush distances and blast radii are rounded to whole
            // meters.
            Language.Add(prefix + "SECONDARY_DESCRIPTION",
                $"Hold to gather a Chidori in the Susanoo's hand ({PerfectStaticValues.takeGatherMin:0.#}-{PerfectStaticValues.takeGatherMax:0.#}s), then let go: a rush of {PerfectStaticValues.takeRushMin:0}-{PerfectStaticValues.takeRushMax:0}m at the enemy you aim at for <style=cIsDamage>{P(PerfectStaticValues.takeRushDamage)}%</style>, " +
                $"and a blast of <style=cIsDamage>{P(PerfectStaticValues.takeBlastDamageMin)}-{P(PerfectStaticValues.takeBlastDamageMax)}%</style> in {PerfectStaticValues.takeBlastRadiusMin:0}-{PerfectStaticValues.takeBlastRadiusMax:0}m. Both <style=cIsDamage>stun</style>.");

            Language.Add(prefix + "UTILITY_NAME", "Susanoo Wings");
            // rushCharges and, below, meteorCount and slashBoltsMax are interpolated with no
            // format, so they print as the stored numbers.
            Language.Add(prefix + "UTILITY_DESCRIPTION",
                $"Rush {PerfectStaticValues.rushDistance:0}m along your aim for <style=cIsDamage>{P(PerfectStaticValues.rushDamage)}%</style>, <style=cIsDamage>stunning</style>, with a bolt of <style=cIsDamage>{P(PerfectStaticValues.rushBoltDamage)}%</style> on each enemy passed. {PerfectStaticValues.rushCharges} charges.");

            Language.Add(prefix + "SPECIAL_NAME", "Meteors");
            // meteorInterval keeps one decimal; for example an interval of 0.25 prints as "0.3",
            // because the "0.#" format rounds to a single decimal place.
            Language.Add(prefix + "SPECIAL_DESCRIPTION",
                $"{PerfectStaticValues.meteorCount} meteors fall on the enemies around where you aim, one every {PerfectStaticValues.meteorInterval:0.#}s: <style=cIsDamage>{P(PerfectStaticValues.meteorDamage)}%</style> each in {PerfectStaticValues.meteorRadius:0}m.");
        }

        // Key for key with AddEnglish.
        private static void AddSpanish()
        {
            // The whole Spanish set is written once for each code in spanishLanguages.
            foreach (string spanish in spanishLanguages)
            {
                Language.Add(prefix + "NAME", "Susanoo perfecto", spanish);
                // Same values and format specifiers as the English description, so the two
                // languages always quote identical numbers.
                Language.Add(prefix + "DESCRIPTION",
                    $"Desde el <style=cIsUtility>{PerfectStaticValues.enterThreshold:0}%</style>, la tecla del Ōgi te envuelve en el <style=cIsDamage>Susanoo perfecto</style> mientras la barra se vacía ({PerfectStaticValues.drainPerSecond:0} % por segundo): <style=cIsUtility>+{PerfectStaticValues.armor:0} de armadura</style>, <style=cIsUtility>+{P(PerfectStaticValues.moveSpeedBonus)}% de velocidad</style>, <style=cIsDamage>+{P(PerfectStaticValues.manifestationBonus)}% de daño</style> por Manifestación, que dejan de desvanecerse, cuatro habilidades nuevas, y mantén Salto para volar. " +
                    $"Pulsa otra vez para salir: cada {PerfectStaticValues.leftoverPerPoint:0.#} % que quede se vuelve una Manifestación. Si la vacías del todo, quedas agotado {PerfectStaticValues.exhaustedDuration:0} s.", spanish);

                Language.Add(prefix + "PRIMARY_NAME", "Espada del Susanoo", spanish);
                // Indexes slashDamage exactly as the English primary text does, with the same
                // three-row requirement.
                Language.Add(prefix + "PRIMARY_DESCRIPTION",
                    $"Tres tajos de la espada del Susanoo: <style=cIsDamage>{P(PerfectStaticValues.slashDamage[0][0])}%</style>, <style=cIsDamage>2x{P(PerfectStaticValues.slashDamage[1][0])}%</style> y <style=cIsDamage>{P(PerfectStaticValues.slashDamage[2][0])}%</style>. " +
                    $"Los dos primeros llaman un rayo sobre hasta {PerfectStaticValues.slashBoltsMax} enemigos que cortan (<style=cIsDamage>{P(PerfectStaticValues.slashBoltDamage)}%</style>); el último lanza <style=cIsDamage>llamas negras</style> {PerfectStaticValues.waveRange:0} m por el suelo con <style=cIsDamage>{P(PerfectStaticValues.waveDamage)}%</style>, y <style=cIsDamage>queman</style>.", spanish);

                Language.Add(prefix + "SECONDARY_NAME", "Takemikazuchi", spanish);
                Language.Add(prefix + "SECONDARY_DESCRIPTION",
                    $"Mantén para reunir un Chidori en la mano del Susanoo ({PerfectStaticValues.takeGatherMin:0.#}-{PerfectStaticValues.takeGatherMax:0.#} s) y suelta: una embestida de {PerfectStaticValues.takeRushMin:0}-{PerfectStaticValues.takeRushMax:0} m hacia el enemigo al que apuntas con <style=cIsDamage>{P(PerfectStaticValues.takeRushDamage)}%</style>, " +
                    $"y una explosión de <style=cIsDamage>{P(PerfectStaticValues.takeBlastDamageMin)}-{P(PerfectStaticValues.takeBlastDamageMax)}%</style> en {PerfectStaticValues.takeBlastRadiusMin:0}-{PerfectStaticValues.takeBlastRadiusMax:0} m. Las dos <style=cIsDamage>aturden</style>.", spanish);

                Language.Add(prefix + "UTILITY_NAME", "Alas del Susanoo", spanish);
                Language.Add(prefix + "UTILITY_DESCRIPTION",
                    $"Embiste {PerfectStaticValues.rushDistance:0} m hacia donde apuntas con <style=cIsDamage>{P(PerfectStaticValues.rushDamage)}%</style>, <style=cIsDamage>aturdiendo</style>, con un rayo de <style=cIsDamage>{P(PerfectStaticValues.rushBoltDamage)}%</style> sobre cada enemigo que atraviesas. {PerfectStaticValues.rushCharges} cargas.", spanish);

                Language.Add(prefix + "SPECIAL_NAME", "Meteoros", spanish);
                Language.Add(prefix + "SPECIAL_DESCRIPTION",
                    $"Caen {PerfectStaticValues.meteorCount} meteoros sobre los enemigos alrededor de donde apuntas, uno cada {PerfectStaticValues.meteorInterval:0.#} s: <style=cIsDamage>{P(PerfectStaticValues.meteorDamage)}%</style> cada uno en {PerfectStaticValues.meteorRadius:0} m.", spanish);
            }
        }
    }
}
