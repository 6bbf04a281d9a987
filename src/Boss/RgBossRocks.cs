/*
 * Drops a timed series of rocks on the boss's foes. On entry the server picks a foe and a start
 * point near the rim for each rock and flies the rock up to a point 18 units above that foe.
 * FixedUpdate then handles each rock in turn: it measures the landing point when the rock falls
 * and flies it down over drop seconds. On landing it blasts, shakes and spawns an RgRock. Every
 * step is staggered by the rock's index times rocksEvery, and the per-rock flags make each step
 * run once.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    // Server-computed sites shown by client-simulated rocks.
    public class RgBossRocks : RgBossState
    {
        /// <summary>
        /// Seconds from a rock leaving its top point to landing; the warning circle, the fall
        /// flight and the landing check all add it.
        /// </summary>
        float drop = 0.45f;
        public int count;
        bool[] fell;
        bool[] landed;
        CharacterBody[] aims;
        Vector3[] tops;
        Vector3[] points;

        public override void OnEnter()
        {
            base.OnEnter();

            // More things in the air below half health.
            if (count <= 0)
            {
                count = Life <= 0.5f ? RinneganBossValues.rocksCountLow : RinneganBossValues.rocksCount;
            }
            fell = new bool[count];
            landed = new bool[count];
            aims = new CharacterBody[count];
            tops = new Vector3[count];
            points = new Vector3[count];

            PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.6f, 0.08f);
            RinneganEye.Flare(gameObject, RinneganBossValues.rocksRise + drop + count * RinneganBossValues.rocksEvery);
            Util.PlaySound(SasukeSounds.chibakuCast, gameObject);
            Say(SasukeVoiceLines.ChibakuTensei, 1f, false);

            if (!NetworkServer.active)
            {
                return;
            }

            // Every foe, the target first; when there are fewer than he makes,
            // the rocks go round them again.
            List<CharacterBody> foes = RgStrike.Foes(Team);
            CharacterBody victim = TargetBody;
            if (victim)
            {
                foes.Remove(victim);
                foes.Insert(0, victim);
            }
            KizunaArena arena = KizunaArena.current;
            for (int index = 0; index < count; index++)
            {
                // Rocks are dealt round the list: with three rocks and two foes, rocks 0 and 2 go
                // to the target and rock 1 to the other foe. With no foes, the aim stays null and
                // the rock heads 12 units ahead of him.
                aims[index] = foes.Count > 0 ? foes[index % foes.Count] : null;

                // Well clear of the far edge, then checked against the ground.
                Vector3 bearing = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Vector3.forward;
                // With an arena, the start is on a random bearing from its center, 2 units inside
                // its radius but no closer than 5; without one, it is 15 units from his feet.
                Vector3 start = arena != null
                    ? arena.center + bearing * Mathf.Max(5f, arena.radius - 2f)
                    : characterBody.footPosition + bearing * 15f;
                start = RgStrike.Ground(start, 6f, 20f);

                Vector3 aim = aims[index] ? aims[index].footPosition : characterBody.footPosition + Forward * 12f;
                tops[index] = aim + Vector3.up * 18f;

                RgVfx.Fly(RgVfx.Look.Rock, start, tops[index], RinneganBossValues.rocksRise + index * RinneganBossValues.rocksEvery, 7f, 4f);
                if (aims[index])
                {
                    // The circle is tied to the foe's object and lasts until that rock lands, at
                    // its rise time plus drop.
                    RgVfx.Warn(RgVfx.Shape.Circle, aims[index].footPosition, Vector3.forward,
                               RinneganBossValues.rocksRadius, RinneganBossValues.rocksRise + index * RinneganBossValues.rocksEvery + drop, RgVfx.violet, 0f, aims[index].gameObject, drop);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            for (int index = 0; index < count; index++)
            {
                float throwAt = RinneganBossValues.rocksRise + index * RinneganBossValues.rocksEvery;
                if (!fell[index] && fixedAge >= throwAt)
                {
                    fell[index] = true;

                    // On the circle itself, measured when it falls.
                    if (NetworkServer.active)
                    {
                        // Measured at the moment of falling, so the rock follows a moving foe
                        // until then; only the server fills points, and only the server reads
                        // them.
                        points[index] = aims[index]
                            ? RgStrike.Ground(aims[index].footPosition, 2f, 40f)
                            : RgStrike.Ground(tops[index] - Vector3.up * 18f, 3f, 25f);
                        RgVfx.Fly(RgVfx.Look.Rock, tops[index], points[index] + Vector3.up * 2f,
                                  drop, 7f, 0f);
                    }
                }

                if (fell[index] && !landed[index] && fixedAge >= throwAt + drop)
                {
                    landed[index] = true;
                    Util.PlaySound(SasukeSounds.susanooHit, gameObject);
                    if (NetworkServer.active)
                    {
                        RgStrike.Blast(characterBody, points[index], RinneganBossValues.rocksRadius, RinneganBossValues.rocksDamage, 1200f, 600f, DamageTypeCombo.GenericSecondary, 1f);
                        Fx(SasukeAssets.chibakuCrushEffect, points[index], 6f, true);
                        RgStrike.Shake(points[index], 2f, 0.3f, 50f);
                        RgRock.Spawn(false, points[index], RinneganBossValues.rockLife, RinneganBossValues.rocksMost);
                    }
                }
            }

            // Waits for the last rock plus half a second. With rocksRise 1, rocksEvery 0.3, drop
            // 0.45 and four rocks, the last lands at 2.35 and the hand-off comes at 2.85.
            if (isAuthority && fixedAge >= RinneganBossValues.rocksRise + (count - 1) * RinneganBossValues.rocksEvery + drop + 0.5f)
            {
                outer.SetNextState(new RgBossRest { duration = 1.5f });
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(count);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            count = reader.ReadInt32();
        }
    }
}
