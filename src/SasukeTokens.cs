/*
 * Builds every display string for the character and hands each key and text to Language.Add. The
 * English set goes first, then the same keys again once for each Spanish locale code. Init is the
 * entry point and runs the English pass before the Spanish one. Most skill texts are interpolated
 * from SasukeStaticValues at the moment Init runs; damage coefficients pass through P to become
 * whole percentages, while lengths and times use their own number formats inline. The formats
 * carry no culture argument, so decimal separators follow the culture that is current when Init
 * runs, in every locale's text.
 */
using System;
using System.Linq;
using SasukeRinneganMod.Modules;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan {
    /// <summary>
    /// Registers the display strings for the character under the "QUANENIA_SASUKERINNEGAN_" token
    /// prefix, in English and then in the listed Spanish locales.
    /// </summary>
    public static class SasukeTokens {
        /// <summary>
        /// AddSpanish makes one full pass over the keys for each code listed here, so adding a code
        /// adds a pass; a repeated code would send every Spanish key to Language.Add twice.
        /// </summary>
        private static readonly string[] spanishLanguages = { "es-419", "es-ES" };
        /// <summary>
        /// The jab, cut, sweep, swing, turnCut, spinCut and finisher
        /// coefficients, kept in that order. Only Min and Max are read from it, giving 0.8 and 3.3,
        /// which show as "80%" to "330%".
        /// </summary>
        private static readonly float[] comboBlows = { SasukeStaticValues.jabDamageCoefficient, SasukeStaticValues.cutDamageCoefficient,
            SasukeStaticValues.sweepDamageCoefficient, SasukeStaticValues.swingDamageCoefficient, SasukeStaticValues.turnCutDamageCoefficient,
            SasukeStaticValues.spinCutDamageCoefficient, SasukeStaticValues.finisherDamageCoefficient };

        /// <summary>
        /// Multiplies by 100 and formats with 0, which rounds to a whole number and adds no % sign,
        /// so callers write the sign: 1.2 gives "120", 0.08 gives "8" and 36 gives "3600". A
        /// percentage with a fraction, such as 12.5, loses the fraction to rounding.
        /// </summary>
        private static string P(float coefficient) => (100f * coefficient).ToString("0");

        /// <summary>
        /// Calling it again repeats every Language.Add call with the same keys and texts.
        /// </summary>
        public static void Init() {
            AddEnglish();
            AddSpanish();
        }

        /// <summary>
        /// Calls Language.Add with only a key and a text; AddSpanish passes the locale code as a
        /// third argument for the same keys.
        /// </summary>
        private static void AddEnglish() {
            // The same prefix literal appears in AddSpanish; the two must match for the Spanish
            // entries to use the English keys.
            var lang = "QUANENIA_SASUKERINNEGAN_";
            // Environment.NewLine follows the platform, so each nl + nl pair leaves one blank line
            // between paragraphs in that platform's line ending.
            var nl = Environment.NewLine;
            // The color tag opened after the first sentence applies to all six "< ! >" tips that
            // follow it.
            var description = "Sasuke at his peak: the Rinnegan bends space, and the Susanoo fights beside him." + "<color=#CCD3E0>" + nl + nl
                            + "< ! > The hits of your skills fill the Rinnegan's six tomoe; at six, the Susanoo strikes where you fight by itself, stronger every time (the ×N)." + nl + nl
                            + "< ! > Amenotejikara swaps you with an enemy: drop it into your fight, or get out of one." + nl + nl
                            + "< ! > Hold the black Chidori and Amaterasu goes with it: farther, harder, and it burns." + nl + nl
                            + "< ! > Chibaku Tensei gathers the enemies into a sphere: strike them all, then crush it with the key again." + nl + nl
                            + "< ! > Chakra control: hold Jump against a wall to run on it." + nl + nl
                            + "< ! > Fighting fills the Ogi (X, from 50%): Indra's Arrow. Shoot it into your own Chibaku Tensei." + nl + nl;

            Language.Add(lang + "NAME", "Sasuke (Rinnegan)");
            Language.Add(lang + "DESCRIPTION", description);
            Language.Add(lang + "SUBTITLE", "Reincarnation of Indra");
            Language.Add(lang + "LORE", "The Sage of Six Paths gave him the Moon's half of his power. With one eye that bends space and another that sees through everything, he stood beside Naruto against a goddess, and then against Naruto himself.");
            Language.Add(lang + "OUTRO_FLAVOR", "..and so he left, to see the world with his own eyes.");
            Language.Add(lang + "OUTRO_FAILURE", "..and so he vanished, his revolution unfinished.");

            Language.Add(lang + "SKIN_FINAL_NAME", "Final Fight");
            Language.Add(lang + "PASSIVE_NAME", "Latent Susanoo");
            // Traced with the current values: "one of 6 tomoe", "a sweep for 120%", "a fist for
            // 200% in 6.5m", "a cut for 160%", then "(15s, no limit)" and "+8%". tomoeCount is an
            // int and needs no format.
            Language.Add(lang + "PASSIVE_DESCRIPTION",
                $"Every hit of your skills and items fills one of {SasukeStaticValues.tomoeCount} tomoe. At the last, the <style=cIsDamage>Susanoo</style> strikes where you fight: a sweep for <style=cIsDamage>{P(SasukeStaticValues.armDamageCoefficient)}%</style>, a fist for <style=cIsDamage>{P(SasukeStaticValues.slamDamageCoefficient)}%</style> in {SasukeStaticValues.slamRadius:0.#}m (<style=cIsDamage>stunning</style>) and a cut for <style=cIsDamage>{P(SasukeStaticValues.bladeDamageCoefficient)}%</style>. " +
                $"Each time is a <style=cIsDamage>Manifestation</style> ({SasukeStaticValues.manifestationLifetime:0}s, no limit): <style=cIsDamage>+{P(SasukeStaticValues.manifestationBonus)}%</style> to its blows and to Indra's Arrow.");

            Language.Add(lang + "PRIMARY_KUSANAGI_NAME", "Kusanagi");
            // The dive clause reads diveDamageCoefficient 3.3 and diveRadius 5 and prints "330% in
            // 5m"; the combo range before it changes only when its smallest or largest entry
            // changes.
            Language.Add(lang + "PRIMARY_KUSANAGI_DESCRIPTION",
                $"<style=cIsUtility>Agile.</style> The Kusanagi and the Susanoo's blade: <style=cIsDamage>{P(comboBlows.Min())}%</style> to <style=cIsDamage>{P(comboBlows.Max())}%</style>. " +
                $"In the air, looking down, a dive: <style=cIsDamage>{P(SasukeStaticValues.diveDamageCoefficient)}%</style> in {SasukeStaticValues.diveRadius:0}m.");

            Language.Add(lang + "SECONDARY_CHIDORI_NAME", "Black Chidori");
            // The tap sentence uses the chidori constants and the hold sentence the enton ones:
            // "charge 22m", "300% through", "250% in 4m", then "28m", "400% through", "500% in
            // 7m", ending with "2 charges".
            Language.Add(lang + "SECONDARY_CHIDORI_DESCRIPTION",
                $"Tap: charge {SasukeStaticValues.chidoriDistance:0}m, <style=cIsUtility>invulnerable</style>: <style=cIsDamage>{P(SasukeStaticValues.chidoriDamageCoefficient)}%</style> through, then <style=cIsDamage>{P(SasukeStaticValues.chidoriBurstDamageCoefficient)}%</style> in {SasukeStaticValues.chidoriBurstRadius:0}m. " +
                $"Hold: with <style=cIsDamage>Amaterasu</style>, {SasukeStaticValues.entonDistance:0}m, <style=cIsDamage>{P(SasukeStaticValues.entonDamageCoefficient)}%</style> through and <style=cIsDamage>{P(SasukeStaticValues.entonBurstDamageCoefficient)}%</style> in {SasukeStaticValues.entonBurstRadius:0}m, and it <style=cIsDamage>burns</style>; you teleport to the enemy at your crosshair first. " +
                $"Both <style=cIsDamage>stun</style>. {SasukeStaticValues.chidoriCharges} charges.");

            Language.Add(lang + "UTILITY_SWAP_NAME", "Amenotejikara");
            // With the current values this prints "(60m)", "250% in 6m" and "a 25m step. 2
            // charges."; blinkRange and swapRange are separate constants, so the step with no
            // enemy is shorter than the swap reach.
            Language.Add(lang + "UTILITY_SWAP_DESCRIPTION",
                $"<style=cIsUtility>Instant.</style> Swap places with the enemy at your crosshair ({SasukeStaticValues.swapRange:0}m): it arrives <style=cIsDamage>stunned</style> on stakes of Amaterasu, <style=cIsDamage>{P(SasukeStaticValues.swapDamageCoefficient)}%</style> in {SasukeStaticValues.swapRadius:0}m, <style=cIsDamage>burning</style>. " +
                $"With no enemy, a {SasukeStaticValues.blinkRange:0}m step. {SasukeStaticValues.swapCharges} charges.");

            Language.Add(lang + "SPECIAL_CHIBAKU_NAME", "Chibaku Tensei");
            // chibakuRadius prints "24m" with format 0, chibakuHold prints "3s" with 0.#, and the
            // crush reads "700% in 11m".
            Language.Add(lang + "SPECIAL_CHIBAKU_DESCRIPTION",
                $"Every enemy within {SasukeStaticValues.chibakuRadius:0}m of where you aim is drawn into a sphere of rock, <style=cIsDamage>helpless</style> for {SasukeStaticValues.chibakuHold:0.#}s (bosses: slowed). " +
                $"Press again, or wait: it's <style=cIsDamage>crushed</style> for <style=cIsDamage>{P(SasukeStaticValues.crushDamageCoefficient)}%</style> in {SasukeStaticValues.crushRadius:0}m, <style=cIsDamage>stunning</style>.");

            Language.Add(lang + "OGI_NAME", "Ogi: Indra's Arrow");
            // castThreshold goes through format 0, not P, with a literal % after it. The arrow
            // coefficients 9 and 36 print "900-3600%", the radii "14-22m", indraSphereBonus 0.2
            // "+20%", indraManifestationBonus 0.08 "+8%" and indraArmor "+100 armor".
            Language.Add(lang + "OGI_DESCRIPTION",
                $"From <style=cIsUtility>{SasukeStaticValues.castThreshold:0}%</style>, spends the whole gauge. <style=cIsDamage>Indra's Susanoo</style> draws its bow (<style=cIsUtility>+{SasukeStaticValues.indraArmor:0} armor</style>) and its arrow pierces everything: " +
                $"<style=cIsDamage>{P(SasukeStaticValues.arrowDamageMin)}-{P(SasukeStaticValues.arrowDamageMax)}%</style> in {SasukeStaticValues.arrowRadiusMin:0}-{SasukeStaticValues.arrowRadiusMax:0}m, <style=cIsDamage>+{P(SasukeStaticValues.indraSphereBonus)}%</style> into your Chibaku Tensei, <style=cIsDamage>+{P(SasukeStaticValues.indraManifestationBonus)}%</style> per Manifestation. The fuller the gauge, the bigger.");

            // A fixed text with no interpolated value.
            Language.Add(lang + "KEYWORD_GRAVITY", "Held by the Chibaku Tensei: slowed.");
        }

        /// <summary>
        /// Sends the same 20 keys as AddEnglish once for each code in spanishLanguages, so two
        /// codes make 40 calls. A key added to AddEnglish gets no Spanish entry unless a matching
        /// line is added inside this loop.
        /// </summary>
        private static void AddSpanish() {
            var lang = "QUANENIA_SASUKERINNEGAN_";
            var nl = Environment.NewLine;
            // Every string is rebuilt on each pass, so both codes receive identical texts and
            // numbers.
            foreach (var spanish in spanishLanguages) {
                Language.Add(lang + "NAME", "Sasuke (Rinnegan)", spanish);
                Language.Add(lang + "DESCRIPTION", "Sasuke en su cúspide: el Rinnegan dobla el espacio y el Susanoo pelea a su lado." + "<color=#CCD3E0>" + nl + nl
                                                   + "< ! > Los golpes de tus habilidades llenan los seis tomoe del Rinnegan; al sexto, el Susanoo golpea solo donde peleas, cada vez más fuerte (el ×N)." + nl + nl
                                                   + "< ! > Amenotejikara te cambia de sitio con un enemigo: mételo en tu pelea, o sal de una." + nl + nl
                                                   + "< ! > Mantén el Chidori negro y lleva el Amaterasu: más lejos, más daño, y quema." + nl + nl
                                                   + "< ! > El Chibaku Tensei junta a los enemigos en una esfera: golpéalos a todos y aplástala pulsando otra vez." + nl + nl
                                                   + "< ! > Control del chakra: mantén Salto contra una pared para correr por ella." + nl + nl
                                                   + "< ! > Pelear llena el Ōgi (X, desde el 50 %): la Flecha de Indra. Dispárala a tu propio Chibaku Tensei." + nl + nl, spanish);
                Language.Add(lang + "SUBTITLE", "Reencarnación de Indra", spanish);
                Language.Add(lang + "LORE", "El Sabio de los Seis Caminos le dio la mitad lunar de su poder. Con un ojo que dobla el espacio y otro que lo ve todo, luchó junto a Naruto contra una diosa, y después contra el propio Naruto.", spanish);
                Language.Add(lang + "OUTRO_FLAVOR", "..y así se marchó, a ver el mundo con sus propios ojos.", spanish);
                Language.Add(lang + "OUTRO_FAILURE", "..y así desapareció, con su revolución sin terminar.", spanish);

                Language.Add(lang + "SKIN_FINAL_NAME", "Combate final", spanish);
                Language.Add(lang + "PASSIVE_NAME", "Susanoo latente", spanish);
                // The locale code goes only to Language.Add and does not change number formatting,
                // so 6.5 prints with the separator of the current culture, as in English. The
                // Spanish text puts a space before units, as in "6.5 m" and "15 s".
                Language.Add(lang + "PASSIVE_DESCRIPTION",
                    $"Cada golpe de tus habilidades y objetos llena uno de los {SasukeStaticValues.tomoeCount} tomoe. Al último, el <style=cIsDamage>Susanoo</style> golpea donde peleas: un barrido de <style=cIsDamage>{P(SasukeStaticValues.armDamageCoefficient)}%</style>, un puñetazo de <style=cIsDamage>{P(SasukeStaticValues.slamDamageCoefficient)}%</style> en {SasukeStaticValues.slamRadius:0.#} m (<style=cIsDamage>aturde</style>) y un tajo de <style=cIsDamage>{P(SasukeStaticValues.bladeDamageCoefficient)}%</style>. " +
                    $"Cada vez es una <style=cIsDamage>Manifestación</style> ({SasukeStaticValues.manifestationLifetime:0} s, sin límite): <style=cIsDamage>+{P(SasukeStaticValues.manifestationBonus)}%</style> a sus golpes y a la Flecha de Indra.", spanish);

                Language.Add(lang + "PRIMARY_KUSANAGI_NAME", "Kusanagi", spanish);
                Language.Add(lang + "PRIMARY_KUSANAGI_DESCRIPTION",
                    $"<style=cIsUtility>Ágil.</style> La Kusanagi y la espada del Susanoo: de <style=cIsDamage>{P(comboBlows.Min())}%</style> a <style=cIsDamage>{P(comboBlows.Max())}%</style>. " +
                    $"En el aire, mirando abajo, un picado: <style=cIsDamage>{P(SasukeStaticValues.diveDamageCoefficient)}%</style> en {SasukeStaticValues.diveRadius:0} m.", spanish);

                Language.Add(lang + "SECONDARY_CHIDORI_NAME", "Chidori negro", spanish);
                Language.Add(lang + "SECONDARY_CHIDORI_DESCRIPTION",
                    $"Pulsado: embistes {SasukeStaticValues.chidoriDistance:0} m, <style=cIsUtility>invulnerable</style>: <style=cIsDamage>{P(SasukeStaticValues.chidoriDamageCoefficient)}%</style> al atravesar y <style=cIsDamage>{P(SasukeStaticValues.chidoriBurstDamageCoefficient)}%</style> en {SasukeStaticValues.chidoriBurstRadius:0} m. " +
                    $"Mantenido: con <style=cIsDamage>Amaterasu</style>, {SasukeStaticValues.entonDistance:0} m, <style=cIsDamage>{P(SasukeStaticValues.entonDamageCoefficient)}%</style> al atravesar y <style=cIsDamage>{P(SasukeStaticValues.entonBurstDamageCoefficient)}%</style> en {SasukeStaticValues.entonBurstRadius:0} m, y <style=cIsDamage>quema</style>; antes te teletransportas al enemigo de tu mira. " +
                    $"Los dos <style=cIsDamage>aturden</style>. {SasukeStaticValues.chidoriCharges} cargas.", spanish);

                Language.Add(lang + "UTILITY_SWAP_NAME", "Amenotejikara", spanish);
                Language.Add(lang + "UTILITY_SWAP_DESCRIPTION",
                    $"<style=cIsUtility>Instantáneo.</style> Te cambias de sitio con el enemigo de tu mira ({SasukeStaticValues.swapRange:0} m): llega <style=cIsDamage>aturdido</style> sobre estacas de Amaterasu, <style=cIsDamage>{P(SasukeStaticValues.swapDamageCoefficient)}%</style> en {SasukeStaticValues.swapRadius:0} m, y <style=cIsDamage>arde</style>. " +
                    $"Sin enemigo, un paso de {SasukeStaticValues.blinkRange:0} m. {SasukeStaticValues.swapCharges} cargas.", spanish);

                Language.Add(lang + "SPECIAL_CHIBAKU_NAME", "Chibaku Tensei", spanish);
                Language.Add(lang + "SPECIAL_CHIBAKU_DESCRIPTION",
                    $"Los enemigos a {SasukeStaticValues.chibakuRadius:0} m de donde apuntas quedan atrapados en una esfera de roca, <style=cIsDamage>indefensos</style> {SasukeStaticValues.chibakuHold:0.#} s (los jefes, frenados). " +
                    $"Pulsa otra vez, o espera: se <style=cIsDamage>aplasta</style> con <style=cIsDamage>{P(SasukeStaticValues.crushDamageCoefficient)}%</style> en {SasukeStaticValues.crushRadius:0} m, <style=cIsDamage>aturde</style>.", spanish);

                Language.Add(lang + "OGI_NAME", "Ōgi: Flecha de Indra", spanish);
                Language.Add(lang + "OGI_DESCRIPTION",
                    $"Desde el <style=cIsUtility>{SasukeStaticValues.castThreshold:0}%</style>, gasta toda la barra. El <style=cIsDamage>Susanoo de Indra</style> tensa su arco (<style=cIsUtility>+{SasukeStaticValues.indraArmor:0} de armadura</style>) y su flecha lo atraviesa todo: " +
                    $"<style=cIsDamage>{P(SasukeStaticValues.arrowDamageMin)}-{P(SasukeStaticValues.arrowDamageMax)}%</style> en {SasukeStaticValues.arrowRadiusMin:0}-{SasukeStaticValues.arrowRadiusMax:0} m, <style=cIsDamage>+{P(SasukeStaticValues.indraSphereBonus)}%</style> contra tu Chibaku Tensei, <style=cIsDamage>+{P(SasukeStaticValues.indraManifestationBonus)}%</style> por Manifestación. Cuanta más barra, más grande.", spanish);

                Language.Add(lang + "KEYWORD_GRAVITY", "Sujeto por el Chibaku Tensei: frenado.", spanish);
            }
        }
    }
}
