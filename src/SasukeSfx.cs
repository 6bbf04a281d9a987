/*
 * Holds the name of his sound bank, the file it is loaded from, and, for each sound, the event
 * names of its variants. SasukeSounds passes each list to StormVoice.Sfx together with a stock
 * fallback event. No list is empty: each holds one to three events, numbered from zero.
 */
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    /// His own sound bank and, per sound, the event names of its variants.
    public static class SasukeSfx
    {
        /// <summary>
        /// This is the bank name without an extension; resource below is the same name with .bnk
        /// added.
        /// </summary>
        public const string bank = "SasukeRinnegan_Sfx";
        public const string resource = "SasukeRinnegan_Sfx.bnk";

        /// <summary>
        /// readonly fixes only the array reference, so entries can still be reassigned. Every event
        /// name follows the pattern Play_SasukeRinneganSfx_ plus the sound plus _n, with n counting
        /// up from 0.
        /// </summary>
        public static readonly string[] KusanagiSwing = {
            "Play_SasukeRinneganSfx_KusanagiSwing_0", "Play_SasukeRinneganSfx_KusanagiSwing_1", "Play_SasukeRinneganSfx_KusanagiSwing_2" };
        public static readonly string[] KusanagiHit = {
            "Play_SasukeRinneganSfx_KusanagiHit_0", "Play_SasukeRinneganSfx_KusanagiHit_1", "Play_SasukeRinneganSfx_KusanagiHit_2" };
        /// <summary>
        /// A sound with a single variant is still a one-element array, matching the string[] that
        /// SasukeSounds passes for every sound.
        /// </summary>
        public static readonly string[] BladeCrackle = {
            "Play_SasukeRinneganSfx_BladeCrackle_0" };
        public static readonly string[] BladeLightningHit = {
            "Play_SasukeRinneganSfx_BladeLightningHit_0" };
        public static readonly string[] ChidoriDash = {
            "Play_SasukeRinneganSfx_ChidoriDash_0", "Play_SasukeRinneganSfx_ChidoriDash_1" };
        public static readonly string[] ChidoriBlast = {
            "Play_SasukeRinneganSfx_ChidoriBlast_0", "Play_SasukeRinneganSfx_ChidoriBlast_1" };
        public static readonly string[] Swap = {
            "Play_SasukeRinneganSfx_Swap_0", "Play_SasukeRinneganSfx_Swap_1" };
        public static readonly string[] SusanooRise = {
            "Play_SasukeRinneganSfx_SusanooRise_0" };
        public static readonly string[] SusanooSwing = {
            "Play_SasukeRinneganSfx_SusanooSwing_0", "Play_SasukeRinneganSfx_SusanooSwing_1" };
        public static readonly string[] SusanooHit = {
            "Play_SasukeRinneganSfx_SusanooHit_0", "Play_SasukeRinneganSfx_SusanooHit_1" };
        public static readonly string[] ChibakuCast = {
            "Play_SasukeRinneganSfx_ChibakuCast_0", "Play_SasukeRinneganSfx_ChibakuCast_1" };
        public static readonly string[] ArrowLoose = {
            "Play_SasukeRinneganSfx_ArrowLoose_0" };
        public static readonly string[] ArrowBurst = {
            "Play_SasukeRinneganSfx_ArrowBurst_0", "Play_SasukeRinneganSfx_ArrowBurst_1" };
    }
}
