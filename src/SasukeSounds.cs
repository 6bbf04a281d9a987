/*
 * Exposes one property per sound, each handing the matching variant list from SasukeSfx and a
 * stock game event name to StormVoice.Sfx and returning the string it gives back. The getters keep
 * no state, so the call runs again on every read. soundbanks names the game banks whose prefixes
 * match the stock fallbacks.
 */
using RoR2;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    /// The sound events, each taken from his own pack (SasukeSfx) with a stock event beside it.
    public static class SasukeSounds
    {
        /// <summary>
        /// Each read makes a new Sfx call. If one result must be used in two places, read the
        /// property once and keep the string.
        /// </summary>
        public static string kusanagiSwing { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.KusanagiSwing, "Play_merc_sword_swing"); } }
        public static string kusanagiHit { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.KusanagiHit, "Play_merc_sword_impact"); } }
        /// <summary>
        /// Some stock fallbacks are shared: the mage lightning cast backs both bladeCrackle and
        /// susanooRise, and the merc swing backs both kusanagiSwing and susanooSwing.
        /// </summary>
        public static string bladeCrackle { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.BladeCrackle, "Play_mage_m1_cast_lightning"); } }
        public static string bladeLightningHit { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.BladeLightningHit, "Play_mage_m1_impact_lightning"); } }

        public static string chidoriDash { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.ChidoriDash, "Play_loader_shift_release"); } }
        public static string chidoriBlast { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.ChidoriBlast, "Play_mage_m2_impact"); } }
        public static string swap { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.Swap, "Play_bandit2_shift_exit"); } }

        public static string susanooRise { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.SusanooRise, "Play_mage_m1_cast_lightning"); } }
        public static string susanooSwing { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.SusanooSwing, "Play_merc_sword_swing"); } }
        public static string susanooHit { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.SusanooHit, "Play_loader_m1_impact"); } }

        /// <summary>
        /// Every fallback's prefix (merc, mage, loader, bandit2) matches one of the four names in
        /// soundbanks below.
        /// </summary>
        public static string chibakuCast { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.ChibakuCast, "Play_loader_R_shock"); } }
        public static string arrowLoose { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.ArrowLoose, "Play_mage_m2_shoot"); } }
        public static string arrowBurst { get { return SasukeRinneganMod.Modules.StormVoice.Sfx(SasukeSfx.ArrowBurst, "Play_mage_R_lightningBlast"); } }

        /// The game's banks that hold the stock events.
        public static readonly string[] soundbanks =
        {
            "char_Merc", "char_Mage", "char_loader", "char_bandit2",
        };
    }
}
