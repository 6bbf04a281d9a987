/*
 * Runs scripted game sessions through Play, which takes console-like commands and returns the log
 * text they produce, then asserts on that text and on live state such as the Ogi gauge, buffs and
 * Kizuna checks. Bodies are spawned under short names that later commands and session.bodies refer
 * to. Log order is taken as game order, with marks found by IndexOf or regular expressions.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using KizunaMod;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using Xunit;

namespace Tests
{
    public class BondTests : Harness
    {
        private int Manifestations => LatentSusanoo.Manifestations(session.Player);

        [Theory]
        [InlineData("IndraAshura")]
        [InlineData("ChibakuKirin")]
        [InlineData("KagutsuchiBlade")]
        [InlineData("ShadowSwap")]
        [InlineData("SwapShuriken")]
        [InlineData("OutOfTime")]
        [InlineData("IceMoon")]
        [InlineData("ExecutionSwap")]
        public void Combo_ThePartRunsToItsFinisherOnTheTarget(string combo)
        {
            Play("wait 8", "spawn z ZabuzaBody 3 0 player", "spawn t BrotherHurtBody 0 12");
            var run = Play($"combo {combo} z t", "wait 4");
            int enter = run.IndexOf($"SasukeRinneganMain -> {combo}Sasuke"), finisher = run.IndexOf("long stun on BrotherHurtBody"),
                exit = run.IndexOf($"{combo}Sasuke -> SasukeRinneganMain");
            // IndexOf gives -1 for a missing mark, so this chain requires all three marks in this
            // order: entry, the long-stun finisher, then the return to main. The whole run is the
            // failure message.
            Assert.True(enter >= 0 && enter < finisher && finisher < exit, run);
            if (combo == "IceMoon") Assert.Contains("signal SasukeRinnegan.ChibakuCaught", run);   // the moon's field reaches the target
        }

        [Fact]
        public void PartnerSignals_OgiLendsGauge_HitsAndArrivalsGrantManifestations()
        {
            Play("wait 8", "spawn n NarutoSixPathsBody 3 3 player", "spawn far NarutoSixPathsBody 45 0 player",
                "spawn s SasukeShippudenBody -3 3 player", "spawn ns NarutoShippudenBody 0 -3 player",
                "spawn sage NarutoSageBody 2 -3 player", "spawn m MinatoBody -2 -3 player", "wait 0.1");
            // Half a gauge a Six Paths Ogi, within 40 m of its caster only.
            Play("signal NarutoSixPaths.Ogi n", "signal NarutoSixPaths.Ogi far");
            // Of the first two Ogi signals, far's (spawned 45 along x) adds nothing under the 40 m
            // rule, and n's gives only half, so the gauge still reads 0. n's second signal makes
            // it 1 and flares.
            Assert.Equal(0, OgiController.Gauge(session.Player));
            Assert.Contains("flare on SasukeRinneganBody", Play("signal NarutoSixPaths.Ogi n"));
            Assert.Equal(1, OgiController.Gauge(session.Player));

            // Select is lazy: nothing is played until ToArray below enumerates it. Each command is
            // then played and the count read right after it, one at a time, in order.
            var counts = new[] { "signal SasukeShippuden.Kirin s 8", "signal NarutoShippuden.Rasengan ns", "signal NarutoSage.ArtHit sage",
                "signal NarutoSixPaths.Volley n 2", "signal NarutoSixPaths.Volley n 3", "signal Minato.Arrived m",
                "signal Minato.Arrived m", "wait 1", "signal Minato.Arrived m" }.Select(c => { Play(c); return Manifestations; });
            // Values after each command: 3 after Kirin, then Rasengan +1, ArtHit +2, Volley 2 +0,
            // Volley 3 +1, first arrival +1, an immediate second arrival +0, the wait +0, and an
            // arrival after the wait +1.
            Assert.Equal(new[] { 3, 4, 6, 6, 7, 8, 8, 8, 9 }, counts.ToArray());
        }

        [Fact]
        public void PartnerChecks_BurningDeathLendsATomoe_DemonHealsAndMarkedCritsOnArmHits()
        {
            Play("wait 8", "spawn i SasukeMangekyouBody -3 0 player", "spawn b1 BeetleBody 6 6", "check SasukeMangekyou.Burning b1");
            Assert.Contains("=SasukeRinneganTomoe x1", Play("damage b1 500"));

            Play("spawn z ZabuzaBody 3 0 player", "check Zabuza.Demon z", "spawn t BrotherHurtBody 0 3",
                "check SasukeMangekyou.Marked t", "damage player 60", "aimat t");
            var fight = Play("hold primary", "wait 3", "release");
            // Each heal pays back a tenth of the arm's hit just before it, and each such hit is a crit.
            var heals = Regex.Matches(fight, @"BrotherHurtBody\(Clone\): ([\d.]+)( crit)? \[[^\]]*\] hp \S+\s+\[heal\] SasukeRinneganBody\(Clone\) \+([\d.]+)");
            Assert.NotEmpty(heals);
            foreach (Match h in heals)
            {
                Assert.True(h.Groups[2].Success, h.Value);
                Assert.Equal(float.Parse(h.Groups[1].Value, CultureInfo.InvariantCulture) * 0.1f, float.Parse(h.Groups[3].Value, CultureInfo.InvariantCulture), 1);
            }
            Assert.Contains("signal SasukeRinnegan.SusanooBlow from SasukeRinneganBody", fight);
        }

        [Fact]
        public void OwnSignalsAndChecks_ChibakuAndAmaterasu()
        {
            Play("wait 8", "spawn b3 BeetleBody 0 10", "aimat b3");
            var chibaku = Play("press special", "wait 0.5");
            Assert.Contains("signal SasukeRinnegan.Chibaku from SasukeRinneganBody", chibaku);
            Assert.Contains("signal SasukeRinnegan.ChibakuCaught from SasukeRinneganBody", chibaku);
            Assert.True(Kizuna.Check("SasukeRinnegan.ChibakuHeld", session.bodies["b3"]));

            var stakes = Play("wait 4", "spawn b4 BeetleBody 0 -8", "aimat b4", "press utility", "wait 0.5");
            Assert.Contains("signal SasukeRinnegan.AmaterasuHit from SasukeRinneganBody value 1", stakes);
            Assert.True(Kizuna.Check("SasukeRinnegan.Burning", session.bodies["b4"]));
        }

        [Fact]
        public void ChibakuKirin_TheFieldEndingOnAScanStepCatchesNoMore()
        {
            Play("wait 0.5", "spawn s SasukeShippudenBody -3 -19 player", "spawn t BrotherHurtBody -4 -20");
            // Assert.Single fails on zero matches or on a second ChibakuCaught, such as one caught
            // on the scan step where the field ends.
            Assert.Single(Regex.Matches(Play("combo ChibakuKirin s t", "wait 4"), "signal SasukeRinnegan.ChibakuCaught"));
        }

        [Fact]
        public void Gift_ChibakuHoldsTheEnemyAnAllyIsAfter_AndItsHitsOnItDealMore_ForThreeSeconds()
        {
            Play("wait 8", "spawn h NarutoShippudenBody -40 0 player", "spawn b2 BeetleBody -40 8", "spawn b3 BeetleBody 0 10", "aimat b3");
            // h stands 40 away from the origin with b2 8 units from it, so pressing special on the
            // aimed b3 must still reach across to gift h and lock b2.
            Assert.Contains("gift SasukeRinneganBody -> NarutoShippudenBody for 3s", Play("press special", "wait 0.5"));
            Assert.True(session.bodies["b2"].HasBuff(RinneganGift.lockedBuff));
            // A 10 hit logs as 13 during the gift and as 10 again after 3 s. The trailing space
            // keeps 13 from matching a longer number such as 130.
            Assert.Contains("NarutoShippudenBody(Clone) -> BeetleBody(Clone): 13 ", Play("damage b2 10 h"));
            Assert.Contains("NarutoShippudenBody(Clone) -> BeetleBody(Clone): 10 ", Play("wait 3", "damage b2 10 h"));
        }

        [Fact]
        public void Kunai_AmenotejikaraLandsOnABondedMinatosKunai()
        {
            var swap = Play("wait 8", "spawn m MinatoBody 5 0 player", "place Minato.Kunai m 0 0 -20", "aim 0 -0.07 -1", "press utility", "wait 0.5");
            Assert.Contains("thread MinatoBody -> SasukeRinneganBody", swap);
            Assert.Contains("[teleport] SasukeRinneganBody(Clone) to (0.00, 0.00, -20.00)", swap);
        }

        [Fact]
        public void Scenes_TheSharedEntrancePlaysHisPart_AndTheValleyActorRuns()
        {
            var entrance = Play("together n NarutoSixPathsBody 4 0", "wait 9");
            Assert.Contains("entrance scene starts with SasukeRinneganBody", entrance);
            Assert.Contains("SasukeRinneganSusanooImpact at (-6.00, 17.00, 0.00) scale 11", entrance);
            Assert.Contains("SasukeIntro -> SasukeRinneganMain", entrance);
            Assert.DoesNotContain("scale 7", entrance);

            var valley = Play("valley SixPaths");
            Assert.Contains("valley SixPaths (left)", valley);
            // No side is given and the log reads left, which is what KizunaValley.Play writes for
            // side false. The burst point equals Core for a stage at the origin with
            // CharacterScale 1 (0 + 1.2 x 1).
            Assert.Contains("SasukeRinneganBlackChidoriBurst at (0.00, 1.20, 0.00) scale 1.5", valley);
        }
    }
}
