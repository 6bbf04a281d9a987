/*
 * Each test runs a fresh session through Harness.Play, which feeds text commands and returns only
 * the log lines they wrote; the assertions then check state transitions, hit tags and the live
 * body's speed, armor, flags, position and pose. Most tests begin with "wait 8" before spawning
 * beetles or a Mithrix at set coordinates, so distances and teleport targets below are known in
 * advance.
 */
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates;
using UnityEngine;
using Xunit;

namespace Tests
{
    // His kit: the Kusanagi combo, Chidori, Amenotejikara, the stat hooks and the wall run.
    public class KitTests : Harness
    {
        /// <summary>
        /// Reads the combo step from the Weapon machine's current state; the direct cast means it
        /// works only while that state is a Kusanagi and fails otherwise, so callers check right
        /// after a press.
        /// </summary>
        private int Swing() => ((Kusanagi)EntityStateMachine.FindByCustomName(session.Player.gameObject, "Weapon").state).swingIndex;

        [Fact]
        public void Primary_AirSwing_Dive_AndTheGroundStepsThroughTheFinisher()
        {
            // The jump and upward aim put the player in the air before the press, so the first
            // swing is the air variant.
            Play("wait 8", "spawn b1 BeetleBody 0 4", "spawn b2 BeetleBody 1 4", "aim 0 0.3 1", "press jump", "wait 0.3");
            Assert.Contains("Weapon: SasukePrimary -> AirKusanagi", Play("press primary", "wait 0.6"));
            var dive = Play("aim 0 -1 0.4", "press primary", "wait 1.5");
            Assert.Contains("Body: SasukeRinneganMain -> KusanagiDive", dive);
            // Both beetles, spawned a metre apart at 4 m, fall inside the dive's radius-5 blast.
            Assert.Contains("r 5: 2 hit", dive);
            var ground = Play("aimat b1", "hold primary", "wait 2", "release primary");
            // The line end in the pattern keeps this from matching the KusanagiFinisher
            // transition, which shares the prefix.
            Assert.Matches(@"Weapon: SasukePrimary -> Kusanagi\r?\n", ground);
            Assert.Contains("Weapon: SasukePrimary -> KusanagiFinisher", ground);
            Assert.Matches(@"-> BeetleBody\(Clone\): [\d.]+ \[Generic/Primary", ground);
        }

        [Fact]
        public void Primary_TheStepAdvancesOnlyWithinTheGrace()
        {
            // The grace runs from the end of a swing, not from the press: 0.3 s after a 0.6 s swing still goes on.
            Play("wait 8", "spawn b1 BeetleBody 0 3", "spawn b2 BeetleBody 1 3", "aimat b1", "press primary", "wait 0.5", "press primary", "wait 0.9",
                "press primary", "wait 0.05");
            // Three presses leave the index at 2, the third step of a zero-based count.
            Assert.Equal(2, Swing());
            Play("wait 1.5", "press primary", "wait 0.05");
            // After 1.5 s idle the grace is gone, so the next press starts the combo over at 0.
            Assert.Equal(0, Swing());
        }

        [Fact]
        public void Secondary_TapRushes_HoldGathersAndRushesWithAmaterasu()
        {
            // A body already safe from falls stays so after the rush's flight.
            Play("wait 8");
            // The flag is set before the rush so the check after it shows the rush leaves an
            // existing flag in place.
            session.Player.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            var tap = Play("spawn b1 BeetleBody 0 8", "spawn b2 BeetleBody 1 9", "aimat b1", "press secondary", "wait 1");
            Play("wait 6");
            // Checked only after the extra 6 s, once the rush's flight is over.
            Assert.NotEqual(0u, (uint)(session.Player.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage));
            Assert.Contains("Body: ChidoriGather -> ChidoriRush", tap);
            Assert.Matches(@"-> BeetleBody\(Clone\): [\d.]+ \[Stun1s/Secondary modded 1\]", tap);
            Assert.DoesNotContain("SasukeRinneganAmaterasu", tap);
            var hold = Play("spawn b3 BeetleBody 8 12", "spawn b4 BeetleBody 9 13", "aimat b3", "hold secondary", "wait 1", "release secondary", "wait 0.5");
            Assert.Contains("Body: ChidoriGather -> EntonGather", hold);
            Assert.Contains("Body: EntonGather -> ChidoriRush", hold);
            // The held version's hit carries one more modded type than the tap's and, unlike the
            // tap, applies Amaterasu.
            Assert.Matches(@"-> BeetleBody\(Clone\): [\d.]+ \[Stun1s/Secondary modded 1,4\]", hold);
            Assert.Contains("BeetleBody(Clone) +SasukeRinneganAmaterasu", hold);
        }

        [Fact]
        public void Utility_SwapsWithAnEnemy_LandsBesideAChampion_BlinksWithNoTarget()
        {
            var swap = Play("wait 8", "spawn b1 BeetleBody 0 10", "spawn b2 BeetleBody 6 10", "aimat b1", "press utility", "wait 0.3");
            // Swap: the player and b1 trade places, the player going to b1's spot at 10 m and b1
            // to the origin.
            Assert.Contains("[teleport] SasukeRinneganBody(Clone) to (0.00, 0.00, 10.00)", swap);
            Assert.Contains("[teleport] BeetleBody(Clone) to (0.00, 0.00, 0.00)", swap);
            Assert.Contains("[stun] BeetleBody(Clone) 1s", swap);
            Assert.Matches(@"-> BeetleBody\(Clone\): [\d.]+ \[Stun1s/Utility modded 4\]", swap);

            var beside = Play("spawn m1 BrotherHurtBody 0 30", "aimat m1", "press utility", "wait 0.3");
            // With the champion at 30 m, the player lands 3.5 m short of it at 26.5 and the
            // champion is not moved.
            Assert.Contains("[teleport] SasukeRinneganBody(Clone) to (0.00, 0.00, 26.50)", beside);
            Assert.DoesNotContain("[teleport] BrotherHurtBody", beside);
            Assert.Matches(@"-> BrotherHurtBody\(Clone\): [\d.]+ \[Stun1s/Utility modded 4\]", beside);

            var blink = Play("wait 6", "aim 1 0 0", "press utility", "wait 0.3");
            // With no target and aim along +x, the blink moves the player 24.2 m sideways from
            // where the last teleport left him, and deals no Utility damage.
            Assert.Contains("[teleport] SasukeRinneganBody(Clone) to (24.20, 0.00, 26.50)", blink);
            Assert.DoesNotContain("Utility modded", blink);
        }

        [Fact]
        public void StatHooks_SlowAndGravityCutSpeed_IndraAddsArmor()
        {
            Play("wait 8", "spawn m1 BrotherHurtBody 0 12", "spawn b1 BeetleBody 4 12");
            CharacterBody player = session.Player, boss = session.bodies["m1"];
            // Baselines are taken before any skill so each check below is a ratio against them.
            float speed = player.moveSpeed, bossSpeed = boss.moveSpeed, armor = player.armor;
            Assert.Contains("BrotherHurtBody(Clone) +SasukeRinneganGravity", Play("aimat m1", "press special", "wait 0.3"));
            // The Gravity debuff divides the target's speed by 2.5.
            Assert.Equal(bossSpeed / 2.5f, boss.moveSpeed, 3);
            Play("press primary", "wait 0.05");
            // Swinging divides the player's own speed by 1.18.
            Assert.Equal(speed / 1.18f, player.moveSpeed, 3);
            // 60 puts the gauge past the cast threshold so the key casts at once.
            OgiGauge.Add(player, 60f);
            Play("wait 1", "key X", "wait 0.1");
            Assert.Equal(armor + 100f, player.armor, 3);
        }

        [Fact]
        public void StatHooks_AFinisherKill_GetsTheStrongerPush()
        {
            // Holding primary for 1.4 s brings the combo to its finisher; the beetles spawn just
            // ahead and are pre-damaged so the finisher's hit kills them.
            var kill = Play("wait 8", "aim 0 0 1", "hold primary", "wait 1.4", "spawn b1 BeetleBody -0.5 5.5", "spawn b2 BeetleBody 0.5 5.5",
                "damage b1 75", "damage b2 75", "wait 0.5", "release primary");
            Assert.Contains("Weapon: SasukePrimary -> KusanagiFinisher", kill);
            // The finisher's 800 alone moves a 100 kg beetle 8 m/s; the kill's 2000 more throws it metres back.
            foreach (var id in new[] { "b1", "b2" })
            {
                Assert.False(session.bodies[id].healthComponent.alive);
                // Spawned at z 5.5, each must end more than a metre further back, which only the
                // kill's extra push gives.
                Assert.True(session.bodies[id].footPosition.z > 6.5f, id + " at " + session.bodies[id].footPosition);
            }
        }

        [Fact]
        public void WallRun_HoldingJumpAgainstAWall_RunsUpIt()
        {
            Play("wait 8", "spawn b1 BeetleBody 8 8", "spawn b2 BeetleBody 9 8", "wall 0 2 6 12", "move 0 1", "hold jump", "wait 0.4");
            var player = session.Player;
            // Height is sampled 0.4 s into the hold; 0.2 s later it must have risen over a metre
            // with gravity off.
            float y = player.footPosition.y;
            Play("wait 0.2");
            Assert.False(player.characterMotor.useGravity);
            Assert.True(player.footPosition.y > y + 1f);
            // The tight z band shows he stays against the wall instead of passing through or
            // falling away from it.
            Assert.InRange(player.footPosition.z, 0.5f, 1.1f);
            var animator = player.modelLocator.modelTransform.GetComponent<Animator>();
            // The Animator's nonpublic "playing" dictionary, keyed by layer index, is read by
            // reflection to get the state name on the wall layer.
            var pose = (Dictionary<int, string>)typeof(Animator).GetField("playing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(animator);
            Assert.Equal("WallRun", pose[animator.GetLayerIndex("Wall, Override")]);
        }
    }
}
