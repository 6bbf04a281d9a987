/*
 * Names a sound bank and its resource file, then lists the event names for each voice moment, one
 * string array per moment, with every name built from Play_SasukeRinnegan_, the moment and an
 * index. Each array holds at least one name, so element 0 always exists; Grunt has four, Finisher
 * three, Dive, Intro, Lobby and Hurt two each, and the rest one.
 */
namespace SasukeRinneganMod.Survivors.SasukeRinnegan {
    public static class SasukeVoiceLines
    {
        /// <summary>
        /// resource repeats bank with a .bnk extension, so a rename touches both strings.
        /// </summary>
        public const string bank = "SasukeRinnegan_Voices";
        public const string resource = "SasukeRinnegan_Voices.bnk";

        public static readonly string[] Grunt        = { "Play_SasukeRinnegan_Grunt_0", "Play_SasukeRinnegan_Grunt_1", "Play_SasukeRinnegan_Grunt_2", "Play_SasukeRinnegan_Grunt_3" };
        public static readonly string[] Finisher     = { "Play_SasukeRinnegan_Finisher_0", "Play_SasukeRinnegan_Finisher_1", "Play_SasukeRinnegan_Finisher_2" };
        public static readonly string[] Dive         = { "Play_SasukeRinnegan_Dive_0", "Play_SasukeRinnegan_Dive_1" };
        public static readonly string[] Chidori      = { "Play_SasukeRinnegan_Chidori_0" };
        public static readonly string[] ChidoriSpear = { "Play_SasukeRinnegan_ChidoriSpear_0" };
        public static readonly string[] Susanoo      = { "Play_SasukeRinnegan_Susanoo_0" };
        public static readonly string[] ChibakuTensei = { "Play_SasukeRinnegan_ChibakuTensei_0" };
        public static readonly string[] OgiReady     = { "Play_SasukeRinnegan_OgiReady_0" };
        public static readonly string[] Intro        = { "Play_SasukeRinnegan_Intro_0", "Play_SasukeRinnegan_Intro_1" };
        public static readonly string[] Lobby        = { "Play_SasukeRinnegan_Lobby_0", "Play_SasukeRinnegan_Lobby_1" };
        public static readonly string[] Hurt         = { "Play_SasukeRinnegan_Hurt_0", "Play_SasukeRinnegan_Hurt_1" };
        public static readonly string[] Death        = { "Play_SasukeRinnegan_Death_0" };
    }
}
