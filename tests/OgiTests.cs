using System.Text.RegularExpressions;
using SasukeRinneganMod.Ogi;
using Xunit;

namespace Tests
{
    public class OgiTests : Harness
    {
        // A Mithrix (a champion) brought low by the world, then finished by his sword.
        private static string[] Champion(string id) =>
            new[] { $"spawn {id} BrotherHurtBody 3 0", $"damage {id} 1392", $"aimat {id}", "press primary", "wait 1" };

        private int Gauge => OgiController.Gauge(session.Player);

        [Fact]
        public void Ogi_HitsAndKillsFillTheGauge_TheKeyCastsIndrasArrow_AndItStrikes()
        {
            // Two sword hits at half a proc each, then the killing hit and a plain kill (0.5 + 3).
            Assert.Contains("Indra's Arrow 1/100", Play("wait 8", "spawn b1 BeetleBody 0 2.5", "aimat b1", "press primary", "wait 1", "hud"));
            Assert.Contains("Indra's Arrow 4/100", Play("damage b1 60", "press primary", "wait 1", "hud"));
            Assert.DoesNotContain("IndraArrow", Play("key X", "wait 0.5"));
            Play(Champion("m1"));
            Assert.Contains("Indra's Arrow 30/100", Play("hud"));
            Play(Champion("m2"));
            Assert.Contains("Indra's Arrow 55/100 READY [X]", Play("hud"));

            var cast = Play("spawn b2 BeetleBody -2.5 22", "spawn b3 BeetleBody 0 40", "aimat b3", "key X", "wait 0.5");
            Assert.Contains("signal SasukeRinnegan.Ogi from SasukeRinneganBody", cast);
            Assert.Contains("Ogi: Idle -> IndraArrow", cast);
            Assert.Contains("+SasukeRinneganIndra", cast);
            Assert.Equal(0, Gauge);

            // The blast where the aim lands (b3) and the volley along the arrow's way (b2); its own hits add
            // nothing, the kill adds 3.
            var strike = Play("wait 2", "hud");
            Assert.Contains("IndraArrow -> IndraLoose", strike);
            Assert.Equal(2, Regex.Matches(strike, @"\[hit\] SasukeRinneganBody\(Clone\) -> BeetleBody").Count);
            Assert.Contains("Indra's Arrow 3/100", strike);
        }

        [Fact]
        public void Gauge_FractionsAccumulate_ItClampsAtTheCap_AndTheCastEmptiesItWholly()
        {
            Play("wait 8");
            for (int i = 0; i < 3; i++) OgiGauge.Add(session.Player, 0.25f);
            Assert.Equal(0, Gauge);
            OgiGauge.Add(session.Player, 0.25f);
            Assert.Equal(1, Gauge);

            OgiGauge.Add(session.Player, 150f);
            Assert.Contains("Indra's Arrow 100/100 READY", Play("hud"));

            // A cast with a fraction held: nothing of it is left after.
            Play("key X", "wait 3");
            OgiGauge.Add(session.Player, 60.75f);
            Play("key X", "wait 0.1");
            OgiGauge.Add(session.Player, 0.25f);
            Assert.Equal(0, Gauge);
        }

        [Fact]
        public void Key_BelowTheThresholdDoesNothing_AtItCasts()
        {
            Play("wait 8");
            OgiGauge.Add(session.Player, 49.75f);
            Assert.DoesNotContain("IndraArrow", Play("key X", "wait 0.1"));
            Assert.Equal(49, Gauge);
            OgiGauge.Add(session.Player, 0.25f);
            Assert.Contains("Ogi: Idle -> IndraArrow", Play("key X", "wait 0.1"));
        }

        [Fact]
        public void Mastery_ARivalsLevelMakesHisOwnGainsATenthBigger_AndTheMasterKeepsIt()
        {
            Play("wait 8");
            // What the companion library calls when a rival falls.
            OgiMastery.AddLevels(session.Player, 1);
            OgiGauge.Add(session.Player, 10f);
            Assert.Equal(11, Gauge);
            Assert.Contains("(mastery 1)", Play("hud"));

            // A respawn keeps his master, and the master the level.
            Assert.Contains("(mastery 1)", Play("respawn", "wait 0.1", "hud"));
        }
    }
}
