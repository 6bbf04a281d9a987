/*
 * The second stage of the ultimate: it looses the arrow at the chosen point, and after a flight
 * time tied to distance, Strike runs once. Every copy plays the arrow, the lightning and the
 * shake. At the strike, the authority spawns the burst effect and lets go of the sphere. The
 * server deals damage along the path and as a blast at the landing, and tallies the cast into
 * OgiStats. The authority returns to the main state 0.7 s after the strike. OgiStats keeps static
 * totals for every cast in the process until Report reads and resets them.
 */
using EntityStates;
using EntityStates.BeetleQueenMonster;
using EntityStates.Huntress;
using R2API;
using RoR2;
using RoR2.Projectile;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
    public class IndraLoose : BaseSkillState, IOgiState
    {
        public float power;
        public Vector3 to;
        public bool sphere; // released on the Chibaku Tensei's own ground
        private Vector3 from;
        private float flight;
        private bool struck;

        public override void OnEnter()
        {
            base.OnEnter();

            IndraSusanoo rig = IndraSusanoo.Of(gameObject);
            // Without a rig, the arrow starts 3 above the core.
            from = rig ? rig.ArrowFrom : characterBody.corePosition + Vector3.up * 3f;
            if (rig) rig.Loose();

            // One second of flight per 260 units, clamped: 52 units gives 0.2 s, 10 gives 0.08 s
            // and 200 gives 0.6 s.
            flight = Mathf.Clamp(Vector3.Distance(from, to) / 260f, 0.08f, 0.6f);

            PlayCrossfade("Gesture, Override", "IndraRelease", "ThrowBomb.playbackRate", 0.8f, 0.05f);
            Util.PlaySound(SasukeSounds.arrowLoose, gameObject);

            if (SasukeAssets.indraArrowPrefab)
            {
                GameObject shot = Object.Instantiate(SasukeAssets.indraArrowPrefab, from, Util.QuaternionSafeLookRotation(to - from));
                ArrowShot.Loose(shot.transform, to, flight);
            }
            LightningBolt.Create(from, to, 0.7f, flight + 0.3f, true, true);
            LightningBolt.Create(from, to, 0.3f, flight + 0.4f, true, false);
            ShakeEmitter.CreateSimpleShakeEmitter(from, new Wave { amplitude = 2.5f, frequency = 20f, cycleOffset = 0f }, 0.3f, 30f, true);
        }

        public void Again()
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Runs on every copy so each one shakes. The struck flag keeps Strike to a single
            // call.
            if (!struck && fixedAge >= flight) Strike();
            if (isAuthority && fixedAge >= flight + 0.7f) outer.SetNextStateToMain();
        }

        private void Strike()
        {
            struck = true;
            // Mathf.Lerp clamps power to 0..1, so the radius runs from 14 to 22, with power 0.5
            // giving 18.
            float radius = Mathf.Lerp(14f, 22f, power);
            ShakeEmitter.CreateSimpleShakeEmitter(to, new Wave { amplitude = 5f, frequency = 18f, cycleOffset = 0f }, 0.6f, radius * 4f, true);

            if (isAuthority)
            {
                if (SasukeAssets.arrowBurstEffect)
                    EffectManager.SpawnEffect(SasukeAssets.arrowBurstEffect, new EffectData { origin = to, scale = radius }, true);
                if (sphere) ChibakuTensei.LetGo(gameObject);
            }

            if (!NetworkServer.active) return;

            // Example: power 1, released at a sphere, with 2 manifestations gives 36 × 1.2 × 1.16
            // ≈ 50.1 times body damage.
            float burstDamage = Mathf.Lerp(9f, 36f, power) * (sphere ? 1.2f : 1f) * (1f + LatentSusanoo.Manifestations(characterBody) * 0.08f) * characterBody.damage;
            bool crit = characterBody.RollCrit();
            // Half damage along the path with the same crit. Line skips anything inside the blast
            // radius, so no body takes both.
            int hits = Line(burstDamage * 0.5f, crit, radius);
            var damageType = DamageTypeCombo.Generic | DamageType.Stun1s;
            var burst = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = to,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = burstDamage,
                baseForce = 2500f,
                bonusForce = Vector3.down * 1500f,
                crit = crit,
                damageType = damageType,
                procCoefficient = 1f,
                losType = BlastAttack.LoSType.None
            };
            SasukeDamage.MarkOgi(burst);
            hits += burst.Fire().hitCount;

            // The held count is only taken when the arrow was released at the sphere.
            int held = sphere ? ChibakuField.End(characterBody) : 0;
            OgiStats.Count(power, held, hits);
        }

        // Everything between the string and the landing is in the way, and
        // what is in the way takes the volley too - not only what is under
        // the point it lands on.
        private int Line(float damage, bool crit, float burstRadius)
        {
            // Too short a path has nothing to sweep and also avoids dividing by a near-zero
            // length.
            Vector3 way = to - from;
            float distance = way.magnitude;
            if (distance < 1f) return 0;
            TeamIndex team = GetTeam();
            // Bodies with several hurtboxes appear more than once in the sweep; the set keeps
            // their damage to one hit.
            var hit = new HashSet<HealthComponent>();
            foreach (RaycastHit t in Physics.SphereCastAll(from, 3f, way / distance, distance, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox box = t.collider.GetComponent<HurtBox>();
                HealthComponent health = box ? box.healthComponent : null;
                if (!health || !health.alive || health.gameObject == gameObject || hit.Contains(health) || !FriendlyFireManager.ShouldDirectHitProceed(health, team)) continue;
                Vector3 at = health.body ? health.body.corePosition : t.point;
                if ((at - to).sqrMagnitude <= burstRadius * burstRadius) continue; // felled by the strike
                hit.Add(health);
                var damageInfo = new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = damage,
                    crit = crit,
                    position = at,
                    force = way / distance * 1200f,
                    procCoefficient = 1f,
                    damageType = DamageType.Stun1s,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = health.body ? health.body.mainHurtBox : box
                };
                DamageAPI.AddModdedDamageType(damageInfo, SasukeDamage.ogi);
                health.TakeDamage(damageInfo);
                // Damage is applied by hand, so these calls give on-hit effects the same chance to
                // trigger as from a normal attack.
                GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, health.gameObject);
                if (SasukeAssets.hitSparkEffect)
                    EffectManager.SpawnEffect(SasukeAssets.hitSparkEffect, new EffectData { origin = at, scale = 1f }, true);
            }
            return hit.Count;
        }

        public override void OnExit()
        {
            // Always ends the Susanoo, whether the state finishes or is interrupted.
            IndraSusanoo.End(gameObject, 0.6f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Nothing interrupts the loosing.
            return InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The write order must match OnDeserialize.
            writer.Write(power);
            writer.Write(to);
            writer.Write(sphere);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            power = reader.ReadSingle();
            to = reader.ReadVector3();
            sphere = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// The totals are static and shared by every caster in the process. Strike adds to them on the
    /// server.
    /// </summary>
    public static class OgiStats
    {
        private static int casts;
        private static float power;
        private static int held;
        private static int hit;

        public static void Count(float castPower, int heldCount, int hitCount)
        {
            casts++;
            power += castPower;
            held += heldCount;
            hit += hitCount;
        }

        public static string Report()
        {
            // Max(1, casts) guards the average, so with no casts it reads 0.00.
            string line = "\n    ogi: " + casts + " arrows, power avg " + (power / Mathf.Max(1, casts)).ToString("0.00") + ", held in a sphere " + held + ", hit " + hit + ";";
            // Reading the report also resets it, so each report covers only the casts since the
            // previous one.
            hit = held = casts = 0;
            power = 0f;
            return line;
        }
    }
}
