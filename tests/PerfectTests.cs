using System;
using RoR2;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using SasukeRinneganMod.Survivors.SasukeRinnegan.PerfectSusanoo;
using StandIn;
using Xunit;

namespace Tests
{
    // Job 12, the Perfect Susanoo. Each test leaves a fresh profile (no unlock, no loadout choice) for the next.
    public class PerfectTests : Harness, IDisposable
    {
        // The loadout row of FormChoice.Add: the plain Ogi (0) and the Perfect Susanoo (1).
        private const string Row = "SasukeRinneganBodyOgi";
        private const string Hit = @"SasukeRinneganBody\(Clone\) -> BeetleBody\(Clone\)";

        public void Dispose() => Game.ResetProfile();

        private string Cast(float gauge, string then = "wait 0.1")
        {
            OgiGauge.Add(session.Player, gauge);
            return Play("key X", then);
        }

        // Mithrix's last phase dies.
        private string KillMithrix() => Play("spawn m BrotherHurtBody 30 0", "damage m 100000", "wait 0.1");

        // Picked in the loadout, the respawned body carries the form.
        private void Choose()
        {
            LocalUserManager.GetFirstLocalUser().userProfile.GrantUnlockable(PerfectContent.unlockable);
            Assert.Contains($"{Row} 1: chosen", Play($"choose {Row} 1", "respawn", "wait 8"));
        }

        [Fact]
        public void Perfect_Earned_Chosen_CastByTheKey_ItsSkillsHit_ItFlies_ThenDrainsDryAndExits()
        {
            Assert.Contains($"{Row} 1: locked", Play("wait 8", $"choose {Row} 1"));
            Cast(100f, "wait 4");
            Assert.Contains("QuaneniaSasukeRinneganPerfect granted", KillMithrix());
            Assert.Contains($"{Row} 1: chosen", Play($"choose {Row} 1", "respawn", "wait 8"));

            // Past the Ogi's own threshold too, the key is the form's.
            var enter = Cast(60f, "wait 1.5");
            Assert.Contains("Body: SasukeRinneganMain -> PerfectEnter", enter);
            Assert.DoesNotContain("IndraArrow", enter);
            Assert.True(PerfectContent.Transformed(session.Player));

            var slash = Play("spawn s1 BeetleBody 0 6", "aimat s1", "press primary", "wait 1");
            Assert.Contains("Weapon: Idle -> PerfectSlash", slash);
            Assert.Matches(Hit + @": [\d.]+ \[Generic/NoneSpecified", slash); // the sword through PerfectSlashGroup
            Assert.Contains("Flight: Idle -> PerfectFlying", Play("press jump", "wait 0.3", "hold jump", "wait 0.5", "release jump", "wait 1"));
            var chidori = Play("spawn s2 BeetleBody 0 14", "aimat s2", "hold secondary", "wait 0.6", "release secondary", "wait 1.5");
            int strike = chidori.IndexOf("PerfectChidoriRush -> PerfectChidoriStrike");
            Assert.True(strike > 0);
            Assert.Matches(Hit + @": [\d.]+ \[Stun1s/Secondary", chidori.Substring(0, strike)); // the dash itself hits
            var rush = Play("spawn s3 BeetleBody 0 30", "aimat s3", "press utility", "wait 1");
            Assert.Contains("Body: SasukeRinneganMain -> PerfectRush", rush);
            Assert.Matches(Hit + @": [\d.]+ \[Stun1s/Utility", rush);
            var meteors = Play("spawn s4 BeetleBody 15 30", "aimat s4", "press special", "wait 5");
            Assert.Contains("Weapon: Idle -> PerfectMeteorCast", meteors);
            Assert.Matches(Hit + @": [\d.]+ \[Generic/Special", meteors);

            var dry = Play("wait 8");
            Assert.Contains("+SasukeRinneganPerfectSpent", dry);
            Assert.Contains("Body: SasukeRinneganMain -> PerfectExit", dry);
            Assert.False(PerfectContent.Transformed(session.Player));
        }

        [Fact]
        public void Key_EntersOnlyFromTheThreshold_AndFlightWaitsForTheForm()
        {
            Choose();
            Assert.DoesNotContain("PerfectEnter", Cast(24f));
            Assert.DoesNotContain("PerfectFlying", Play("press jump", "wait 0.3", "hold jump", "wait 0.5", "release jump", "wait 1"));
            Assert.Contains("-> PerfectEnter", Cast(1f));
        }

        [Fact]
        public void SecondPress_LeavesEarly_TheLeftoverBanksAsManifestations_WithoutTheSpentBuff()
        {
            Choose();
            Cast(30f, "wait 2");
            var exit = Play("key X", "wait 0.5");
            Assert.Contains("Body: SasukeRinneganMain -> PerfectExit", exit);
            Assert.DoesNotContain("PerfectSpent", exit);
            Assert.Equal(0, OgiController.Gauge(session.Player));
            // About 20 left after two seconds at 5/s: one manifestation per 0.1.
            Assert.InRange(LatentSusanoo.Manifestations(session.Player), 190, 210);
        }

        [Fact]
        public void AStringBegunInTheForm_CountsItsManifestationFromTheFreeze_AsTheLeftoverDoes()
        {
            // A tomoe before the form, five more in it: the string begins two seconds into the freeze.
            Choose();
            LatentSusanoo.Fill(session.Player, 1f, session.Player.corePosition);
            Cast(30f, "wait 2");
            LatentSusanoo.Fill(session.Player, 5f, session.Player.corePosition);
            // All of them, the leftover banked on leaving and the string's own, are gone 15 s after it.
            Play("wait 1", "key X", "wait 16");
            Assert.Equal(0, LatentSusanoo.Manifestations(session.Player));
        }

        [Fact]
        public void Unlock_NotMet_WhenTheOgiWasCastShortOfFull_OrDuringTheMithrixFight()
        {
            Play("wait 8");
            Cast(60f, "wait 4");
            Assert.DoesNotContain("granted", KillMithrix());

            Play("start", "wait 8");
            OgiGauge.Add(session.Player, 100f);
            Play("spawn m BrotherHurtBody 30 0", "key X", "wait 4");
            Assert.DoesNotContain("granted", Play("damage m 100000", "wait 0.1"));
        }
    }
}
