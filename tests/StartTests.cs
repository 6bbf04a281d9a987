/*
 * Checks that the survivor's content registers in the game catalogs, and that its intro, voice
 * lines, HUD pips, hit-stop, Ogi cast key and mastery skin behave in play. StartTests share a
 * session from Harness and drive it with text commands through Play, asserting on the text it
 * returns and on the live bodies. MasteryTests instead build a fresh Example.Session per run,
 * writing to its own StringWriter. The key test restores the default binding in a finally block,
 * so later tests still see X.
 */
using System.Linq;
using RoR2;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Survivors.SasukeRinnegan;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests : Harness
    {
        [Fact]
        public void Load_RegistersTheSurvivorAndItsContent()
        {
            // Every later assertion in this test reads from this prefab, so a missing body fails
            // here first.
            var prefab = BodyCatalog.FindBodyPrefab("SasukeRinneganBody");
            Assert.NotNull(prefab);
            Assert.NotNull(SurvivorCatalog.FindSurvivorDefFromBody(prefab));
            Assert.NotNull(MasterCatalog.FindMasterPrefab("SasukeRinneganMonsterMaster"));
            var skills = prefab.GetComponent<SkillLocator>();
            // Variant 0 of each skill family is the one checked as the default skill.
            Assert.Equal("SasukeRinneganKusanagi", skills.primary.skillFamily.variants[0].skillDef.skillName);
            Assert.Equal("SasukeRinneganChibakuTensei", skills.special.skillFamily.variants[0].skillDef.skillName);
            Assert.True(BuffCatalog.FindBuffIndex("SasukeRinneganTomoe") != BuffIndex.None);
            Assert.Equal("Sasuke (Rinnegan)", Language.GetString("QUANENIA_SASUKERINNEGAN_NAME", "en"));
            // Both Spanish locales must return text that differs from the English description, so
            // a locale that falls back to English fails.
            foreach (var lang in new[] { "es-419", "es-ES" })
                Assert.NotEqual(Language.GetString("QUANENIA_SASUKERINNEGAN_SPECIAL_CHIBAKU_DESCRIPTION", "en"),
                    Language.GetString("QUANENIA_SASUKERINNEGAN_SPECIAL_CHIBAKU_DESCRIPTION", lang));
        }

        [Fact]
        public void Intro_StartsInTheIntroAndReachesMain()
        {
            // Just 0.1 s into the run, the player should still be the intro body.
            Assert.Contains("Body:SasukeIntro", Play("wait 0.1", "status"));
            Assert.DoesNotContain("[error]", Play("wait 1", "respawn"));   // a respawn cuts the intro short
            // After the respawn and 12 more seconds, the player must have switched to the main
            // body.
            Assert.Contains("Body:SasukeRinneganMain", Play("wait 12", "status"));
            Play("start");   // a new run leaves none of the last run's bodies
            // Exactly one live body may carry the survivor's name prefix once the new run starts.
            Assert.Single(session.Live(), b => b.name.StartsWith("SasukeRinneganBody"));
        }

        [Fact]
        public void Voice_LinesOnHurtDeathAndLobby_FromHisOwnBanks()
        {
            // The 8 s wait gets past the intro before damage; this output is reused below for the
            // sfx check.
            var hurt = Play("wait 8", "damage player 40", "wait 1");
            Assert.Contains("Play_SasukeRinnegan_Hurt_", hurt);
            Assert.Contains("Play_SasukeRinnegan_Death_", Play("damage player 500", "wait 1"));
            Assert.Contains("Play_SasukeRinnegan_Lobby_", Play("lobby"));
            // His sfx bank loaded, so his own variants play; the hit sounds are network sounds.
            Assert.Contains("Play_SasukeRinneganSfx_", hurt + Play("wait 0.1"));
            // The hit sound must be a registered network sound event whose name starts with the
            // survivor's sfx prefix.
            Assert.StartsWith("Play_SasukeRinneganSfx_KusanagiHit", NetworkSoundEventCatalog.GetEventNameFromNetworkSoundEventIndex(SasukeAssets.kusanagiHitSound.index));
        }

        [Fact]
        public void Hud_PipsFillFromTomoe_AndTheMeterReportsTheStage()
        {
            Play("wait 8", "spawn b1 BeetleBody 0 2.5", "aimat b1", "press primary", "wait 0.5");
            // The pattern needs at least one filled pip followed by an empty one, so a primary hit
            // fills some of the meter but not all of it.
            Assert.Matches("pips ●+○", Play("hud"));
            var report = Play("stage");
            Assert.Contains("Sasuke (Rinnegan):", report);
            Assert.Contains("skills:", report);
            Assert.Contains("ogi:", report);
        }

        [Fact]
        public void HitStop_FreezesHisMachinesOnANonMeleeHit()
        {
            Play("wait 8", "spawn b1 BeetleBody 0 6", "aimat b1", "press secondary");
            var body = session.Player;
            bool froze = false;
            // Polls up to 120 steps of 0.016 s (about 1.9 s) and stops once every state machine on
            // the body is disabled.
            for (int i = 0; i < 120 && !froze; i++)
            {
                Play("wait 0.016");
                froze = body.GetComponents<EntityStateMachine>().All(m => !m.enabled);
            }
            Assert.True(froze);
        }

        [Fact]
        public void Config_TheOgiKeyIsAnEntry_AndTheBoundKeyCasts()
        {
            Assert.Equal(KeyCode.X, SasukeRinneganSurvivor.ogi.key.Value.MainKey);
            try
            {
                // The finally block puts X back even if an assertion fails, so the changed binding
                // can't leak into other tests.
                Play("config Ogi/Ogi cast key = C");
                Assert.Equal(KeyCode.C, SasukeRinneganSurvivor.ogi.key.Value.MainKey);
                Play("wait 8");
                OgiGauge.Add(session.Player, 60f);
                // Once rebound, the old key X must no longer start the cast.
                Assert.DoesNotContain("IndraArrow", Play("key X", "wait 0.1"));
                Assert.Contains("Ogi: Idle -> IndraArrow", Play("key C", "wait 0.1"));
            }
            finally { Play("config Ogi/Ogi cast key = X"); }
        }
    }

    public class MasteryTests
    {
        /// <summary>
        /// Each call gets a new session and writer, so the output of one run can't satisfy the
        /// assertions about the other.
        /// </summary>
        private static string EndRun(float difficulty)
        {
            var output = new System.IO.StringWriter();
            var session = new Example.Session(output);
            session.Start(difficulty);
            session.Do("endrun win");
            return output.ToString();
        }

        [Fact]
        public void Mastery_WinningOnTheHardestDifficultyUnlocksTheSkin_ALowerOneDoesNot()
        {
            // The same won run grants the unlock at difficulty 3 but not at difficulty 1.
            Assert.DoesNotContain("QuaneniaSasukeRinneganClearGameMonsoon granted", EndRun(1f));
            Assert.Contains("QuaneniaSasukeRinneganClearGameMonsoon granted", EndRun(3f));
            var skins = BodyCatalog.FindBodyPrefab("SasukeRinneganBody").GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
            // The body has two skins, and the second is locked behind the mastery unlockable.
            Assert.Equal(2, skins.Length);
            Assert.Equal(SasukeMastery.unlockableIdentifier, skins[1].unlockableDef.cachedName);
        }
    }
}
