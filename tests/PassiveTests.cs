/*
 * Tests for Chibaku Tensei, the tomoe-driven Susanoo, Amaterasu burns and the monster master's AI,
 * each played through text commands on a fresh session. Checks combine log patterns (state
 * transitions, blast radii, hit tags, buff lines) with direct reads of body state, buff counts and
 * helper queries such as ChibakuTensei.Going, ChibakuField.Holds and LatentSusanoo.Manifestations.
 */
using System.Linq;
using System.Text.RegularExpressions;
using EntityStates;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PassiveTests : Harness
    {
        /// <summary>
        /// Looks up a body spawned under the given id.
        /// </summary>
        private CharacterBody Body(string id) => session.bodies[id];

        [Fact]
        public void Chibaku_TheFieldHoldsTheEnemiesStunnedAtTheCore_ASecondPressCrushesThem()
        {
            Play("wait 8", "spawn b1 BeetleBody 0 8", "spawn b2 BeetleBody 2 9", "aimat b1");
            Assert.Contains("Tensei: Idle -> ChibakuTensei", Play("press special", "wait 1"));
            // Going reports whether the player's Chibaku is running and outputs its core position
            // for the distance checks.
            Assert.True(ChibakuTensei.Going(session.Player.gameObject, out var core));
            foreach (var beetle in new[] { Body("b1"), Body("b2") })
            {
                // After one second of pull both beetles sit within 3.5 m of the core, stunned and
                // held by the field.
                Assert.True(Vector3.Distance(beetle.corePosition, core) < 3.5f);
                Assert.IsType<StunState>(beetle.GetComponent<EntityStateMachine>().state);
                Assert.True(ChibakuField.Holds(beetle));
            }
            // The caught buff counts one stack per held enemy.
            Assert.Equal(2, session.Player.GetBuffCount(SasukeBuffs.chibakuCaughtBuff));
            Assert.DoesNotContain("StunState -> GenericCharacterMain", Play("wait 0.5"));   // renewed, the stun never lapses

            // The second press comes well after 0.6 s, so it crushes; the radius-11 blast hits
            // both and the buff stacks clear.
            var crush = Play("press special", "wait 0.6");
            Assert.Contains("Tensei: ChibakuTensei -> ChibakuCrush", crush);
            Assert.Matches(@"blast by SasukeRinneganBody\(Clone\) at [^\n]* r 11: 2 hit", crush);
            Assert.Equal(0, session.Player.GetBuffCount(SasukeBuffs.chibakuCaughtBuff));
        }

        [Fact]
        public void Chibaku_APressBefore0_6sIsIgnored_TheTimeoutCrushesAt3s()
        {
            Play("wait 8", "spawn b1 BeetleBody 0 8", "spawn b2 BeetleBody 2 9", "aimat b1", "press special", "wait 0.3");
            // The press at 0.3 s is ignored, and by 2.7 s after the cast still no crush has
            // happened.
            Assert.DoesNotContain("ChibakuCrush", Play("press special", "wait 2.4"));
            // At 3.1 s the timeout has fired the crush without any press.
            Assert.Contains("Tensei: ChibakuTensei -> ChibakuCrush", Play("wait 0.4"));
        }

        [Fact]
        public void Passive_SixTomoeLetTheSusanooStrikeThreeBlows_TheManifestationExpiresAfter15s()
        {
            // Two beetles stand within sword reach and two more 14 m out.
            Play("wait 8", "spawn b1 BeetleBody 0 2.5", "spawn b2 BeetleBody 1 3", "spawn b3 BeetleBody 0 14",
                "spawn b4 BeetleBody -1.5 14", "aimat b1");
            var strike = Play("press primary", "wait 0.5", "press primary", "wait 1.5");
            Assert.Contains("=SasukeRinneganTomoe x5", strike);
            Assert.Contains("+SasukeRinneganSusanoo", strike);
            // Sweep, slam and blade: three blasts of their own radii, each landing on the beetles.
            foreach (var radius in new[] { "6", "6.5", "7.5" })
                Assert.Matches($@"blast by SasukeRinneganBody\(Clone\) at [^\n]* r {radius}: [1-9] hit", strike);
            // One SusanooBlow signal per blow, three in all.
            Assert.Equal(3, Regex.Matches(strike, "signal SasukeRinnegan.SusanooBlow").Count);
            Assert.NotNull(session.Player.modelLocator.modelTransform.GetComponent<SusanooVeil>());
            Assert.Equal(1, LatentSusanoo.Manifestations(session.Player));

            // The manifestation is still up 14 s after the first press and gone by 16 s,
            // bracketing the 15 s lifetime.
            Assert.DoesNotContain("SasukeRinneganManifestation x0", Play("wait 12"));
            Assert.Contains("=SasukeRinneganManifestation x0", Play("wait 2"));
        }

        [Fact]
        public void Amaterasu_TheStakesIgniteBothEnemies_TheBurnTicksHurtThem()
        {
            // b1 is the aimed target 10 m out; b2 stands off to the side near the player, and both
            // must still ignite.
            Play("wait 8", "spawn b1 BeetleBody 0 10", "spawn b2 BeetleBody 3 1", "aimat b1");
            var ignite = Play("press utility", "wait 0.1");
            Assert.Equal(2, Regex.Matches(ignite, @"BeetleBody\(Clone\) \+SasukeRinneganAmaterasu").Count);
            Assert.Contains("signal SasukeRinnegan.AmaterasuHit", ignite);

            // Health is snapshotted before the burn window so the drop below is due to the ticks
            // alone.
            var health = new[] { Body("b1"), Body("b2") }.Select(b => b.healthComponent.health).ToArray();
            var burn = Play("wait 2");
            // Six to eight silent ticks in 2 s allows for frame timing; the pattern embeds the
            // burn's modded value so only burn ticks count.
            Assert.InRange(Regex.Matches(burn, $@"-> BeetleBody\(Clone\): [\d.]+ \[Silent/NoneSpecified modded {(int)SasukeDamage.burn}\]").Count, 6, 8);
            Assert.True(Body("b1").healthComponent.health < health[0] && Body("b2").healthComponent.health < health[1]);
            Assert.True(Body("b1").HasBuff(SasukeBuffs.amaterasuBuff));
        }

        [Fact]
        public void AI_HisMasterPicksHisSkillsByDistance_AndHitsThePlayer()
        {
            // The monster spawns 30 m from the player, which the Special pick's distance window
            // below expects.
            Play("wait 8", "spawn s SasukeRinneganMonsterMaster 0 30", "spawn b1 BeetleBody 5 0", "spawn b2 BeetleBody -5 0");
            var fight = Play("wait 12");
            // The reported distance may be 29, 30 or 31 m, allowing for drift before the pick.
            Assert.Matches(@"picks Use Special Chibaku Tensei \((29|30|31)", fight);
            // Each skill is checked on its own state machine: Tensei, Slide and Body.
            Assert.Contains("SasukeRinneganChibakuTensei -> ChibakuTensei on Tensei", fight);
            Assert.Contains("SasukeRinneganAmenotejikara -> Amenotejikara on Slide", fight);
            Assert.Contains("SasukeRinneganChidori -> ChidoriGather on Body", fight);
            Assert.Contains("picks Use Primary Kusanagi", fight);
            // He is the only one pressing skills: every hit on a Sasuke body is his, on the player.
            Assert.Matches(@"SasukeRinneganBody\(Clone\) -> SasukeRinneganBody\(Clone\): [\d.]+ \[Stun1s/Special\]", fight);
            Assert.Matches(@"SasukeRinneganBody\(Clone\) -> SasukeRinneganBody\(Clone\): [\d.]+ \[Stun1s/Utility", fight);
            // He survives the whole 12 s fight.
            Assert.True(Body("s").healthComponent.alive);
        }
    }
}
