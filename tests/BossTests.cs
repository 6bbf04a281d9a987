using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KizunaMod;
using RoR2;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Boss;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BossTests : Harness
    {
        [Fact]
        public void Boss_SpawnsFromHisMaster_FightsTwoPhases_ChangesIntoTheSusanoo_DiesAndDrops()
        {
            var one = Play("wait 8", "boss 0 30", "wait 8", "damage boss 1700", "respawn", "wait 8");
            Assert.Contains("(master QuaneniaSasukeRinneganBossMaster(Clone), team Monster)", one);
            Assert.True(session.bodies["boss"].isBoss);
            Assert.Contains("Body: RgBossEntrance -> RgBossMain", one);
            Assert.Contains("Body: RgBossMain -> RgBossCombo", one);   // his basics up close
            Assert.Contains("Body: RgBossMain -> RgBossIndra", one);   // past 66% of his bar

            // Phase one can't kill him: his bar spent, he changes into the Perfect Susanoo.
            var change = Play("damage boss 5000", "respawn", "wait 10");
            Assert.Contains("hp 1/3800", change);
            Assert.Matches(@"Body: \w+ -> RgBossChange", change);
            Assert.Contains("+SasukeRinneganBossSusanoo", change);
            Assert.Contains("Body: RgBossChange -> RgBossMain", change);
            Assert.Matches(@"Body: RgBossMain -> RgSus\w+", Play("respawn", "wait 12"));

            // He dies in the pool: the rock left at his feet outlasts his going.
            KizunaArena.current.pool = session.bodies["boss"].footPosition;
            KizunaArena.current.poolRadius = 10f;
            var death = Play("damage boss 8000", "wait 4");
            Assert.Contains(RgRock.All, rock => rock.isle);
            Assert.Contains("Body: RgBossMain -> RgBossDeath", death);
            Assert.Contains("-SasukeRinneganBossSusanoo", death);   // the Susanoo breaks apart
            Assert.Matches(@"drops SasukeRinneganChibakuTensei|drops SasukeRinneganPlanetaryDevastation", death);
            Assert.DoesNotContain(session.Live(), b => b.name.StartsWith("QuaneniaSasukeRinneganBoss"));
        }

        // Rides the rival's warning prefab: each warning shown, with what it faces and the meshes it built.
        public class Warned : MonoBehaviour
        {
            public static readonly List<Warned> all = new List<Warned>();
            public EffectData data;
            public Mesh[] meshes;
            private void Start()
            {
                data = GetComponent<EffectComponent>().effectData;
                all.Add(this);
            }
            // The warning builds its meshes in its own Start.
            private void Update() => meshes ??= GetComponentsInChildren<MeshFilter>().Select(filter => filter.sharedMesh).ToArray();
        }

        [Fact]
        public void Boss_TakeWarnsOfTheStripHisAimLocksOn_AndEachWarningFreesItsMeshes()
        {
            if (!RgVfx.telegraph.GetComponent<Warned>()) RgVfx.telegraph.AddComponent<Warned>();
            Play("wait 8", "boss 0 30", "wait 8", "damage boss 5000", "respawn", "wait 10", "respawn", "wait 8", "console rgboss_pattern Take");
            var boss = session.bodies["boss"];
            var machine = EntityStateMachine.FindByCustomName(boss.gameObject, "Body");
            for (int i = 0; i < 300 && !(machine.state is RgSusTake); i++) Play("wait 0.1");
            // He turns after his target stepping aside until the aim locks at 3 s.
            Play("move 1 0", "wait 2", "move 0 0", "wait 1.5");
            var strip = Warned.all.Last(warned => warned.data.genericUInt == (uint)RgVfx.Shape.Strip);
            Assert.InRange(Vector3.Angle(strip.data.rotation * Vector3.forward, boss.characterDirection.forward), 0f, 1f);

            Play("wait 5");
            Assert.All(Warned.all.Where(warned => !warned && warned.meshes != null).SelectMany(warned => warned.meshes), mesh => Assert.True(!mesh));
        }

        [Fact]
        public void Boss_ClosesOnAFarTargetWithChidori()
        {
            Assert.Contains("Body: RgBossMain -> RgBossChidori", Play("wait 8", "boss 0 70", "wait 6"));
        }

        [Fact]
        public void Items_ChibakuCorePullsAndCrushes_DevastationMeteorsTheStrongest_TokensInThreeLanguages()
        {
            foreach (var lang in new[] { "en", "es-419", "es-ES" })
                Assert.Contains("5", Language.GetString("QUANENIA_SASUKERINNEGAN_ITEM_DEVASTATION_DESC", lang));
            Assert.Equal("Planetary Devastation", Language.GetString("QUANENIA_SASUKERINNEGAN_ITEM_DEVASTATION_NAME", "en"));
            Assert.Equal("Devastación planetaria", Language.GetString("QUANENIA_SASUKERINNEGAN_ITEM_DEVASTATION_NAME", "es-ES"));
            Assert.Equal("Chibaku Tensei", Language.GetString("QUANENIA_SASUKERINNEGAN_ITEM_CHIBAKU_NAME", "es-419"));

            // A kill leaves a core where the beetle died: it pulls the two beetles 12 m away in and crushes them.
            // The item is on his master, so a respawned body takes it up.
            var chibaku = Play("wait 8", "give player SasukeRinneganChibakuTensei", "respawn", "wait 8", "spawn b1 BeetleBody 0 3",
                "spawn b2 BeetleBody 10 8", "spawn b3 BeetleBody -8 10", "damage b1 75", "aimat b1", "press primary", "wait 3");
            Assert.Contains("SasukeRinneganChibakuPull", chibaku);
            Assert.Matches(@"blast by SasukeRinneganBody\(Clone\) at .* r 8: 2 hit", chibaku);
            Assert.False(session.bodies["b2"].healthComponent.alive || session.bodies["b3"].healthComponent.alive);

            // Three: three meteors on the strongest enemy in reach, the last a big one; losing Chibaku stops its core.
            var meteors = Play("give player SasukeRinneganChibakuTensei -1", "give player SasukeRinneganPlanetaryDevastation 3",
                "spawn b4 BeetleBody 0 3", "spawn m1 BrotherHurtBody 8 22", "damage b4 75", "aimat b4", "press primary", "wait 2");
            Assert.DoesNotContain("SasukeRinneganChibakuPull", meteors);
            Assert.Equal(3, Regex.Matches(meteors, "SasukeRinneganPerfectMeteorCrash").Count);
            Assert.Matches(@"-> BrotherHurtBody\(Clone\): 300 \[Stun1s", meteors);
            Assert.Contains("[stun] BrotherHurtBody(Clone)", meteors);
        }
    }
}
