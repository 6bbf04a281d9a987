using System.Linq;
using RoR2;
using RoR2.Skills;
using Xunit;

namespace Tests
{
    public class StartTests : Harness
    {
        [Fact]
        public void Load_RegistersTheSurvivorAndItsContent()
        {
            var prefab = BodyCatalog.FindBodyPrefab("SasukeRinneganBody");
            Assert.NotNull(prefab);
            Assert.NotNull(SurvivorCatalog.FindSurvivorDefFromBody(prefab));
            Assert.NotNull(MasterCatalog.FindMasterPrefab("SasukeRinneganMonsterMaster"));
            var skills = prefab.GetComponent<SkillLocator>();
            Assert.Equal("SasukeRinneganKusanagi", skills.primary.skillFamily.variants[0].skillDef.skillName);
            Assert.Equal("SasukeRinneganChibakuTensei", skills.special.skillFamily.variants[0].skillDef.skillName);
            Assert.True(BuffCatalog.FindBuffIndex("SasukeRinneganTomoe") != BuffIndex.None);
            Assert.Equal("Sasuke (Rinnegan)", Language.GetString("QUANENIA_SASUKERINNEGAN_NAME", "en"));
            foreach (var lang in new[] { "es-419", "es-ES" })
                Assert.NotEqual(Language.GetString("QUANENIA_SASUKERINNEGAN_SPECIAL_CHIBAKU_DESCRIPTION", "en"), Language.GetString("QUANENIA_SASUKERINNEGAN_SPECIAL_CHIBAKU_DESCRIPTION", lang));
        }

        [Fact]
        public void Intro_StartsInTheIntroAndReachesMain()
        {
            Assert.Contains("Body:SasukeIntro", Play("wait 0.1", "status"));
            Assert.Contains("Body:SasukeRinneganMain", Play("wait 12", "status"));
        }
    }
}
