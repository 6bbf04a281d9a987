using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    // Chibaku Tensei: a gravity field around a core. Ordinary targets in range are pulled in and held around
    // the core; bosses, champions and targets without a motor are slowed by the gravity buff instead.
    // Every newly caught target takes a hit, and held targets stay stunned while the field lasts.
    public class ChibakuField : MonoBehaviour
    {
        // Every active field, so Holds can ask all of them.
        private static readonly System.Collections.Generic.List<ChibakuField> fields =
            new System.Collections.Generic.List<ChibakuField>();
        /// <summary>
        /// Each held target maps to its slot offset from the core.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<CharacterBody, Vector3> held =
            new System.Collections.Generic.Dictionary<CharacterBody, Vector3>();
        private readonly System.Collections.Generic.HashSet<CharacterBody> slowed = new System.Collections.Generic.HashSet<CharacterBody>();  // boss & champion
        private readonly System.Collections.Generic.List<CharacterBody> gone = new System.Collections.Generic.List<CharacterBody>();
        private CharacterBody body;
        private Vector3 core;
        private float radius;
        private float until;
        private float nextScan;
        private int shownCaught;

        private const float scanInterval = 0.2f;
        private const float pullSpeed = 70f;

        // True while any field holds or slows the target.
        public static bool Holds(CharacterBody enemy)
        {
            if (!enemy)
            {
                return false;
            }
            foreach (ChibakuField field in fields)
            {
                if (field && (field.held.ContainsKey(enemy) || field.slowed.Contains(enemy)))
                {
                    return true;
                }
            }
            return false;
        }

        void OnEnable() => fields.Add(this);

        void OnDisable() => fields.Remove(this);

        // Begin, Release and the scan run on the server only: buffs, damage and motion are simulated there.
        public static void Begin(CharacterBody body, Vector3 core, float radius, float duration)
        {
            if (!NetworkServer.active || !body)
            {
                return;
            }
            // There is one field per body. A previous field releases its buffs before the new one
            // starts.
            End(body);
            ChibakuField field = body.gameObject.AddComponent<ChibakuField>();
            field.body = body;
            field.core = core;
            field.radius = radius;
            // until is measured in fixedTime because FixedUpdate compares against fixedTime.
            field.until = Time.fixedTime + duration;
            SasukeKizuna.ChibakuCast(body, core);
            RinneganGift.Lock(body, core);
        }

        public static int End(CharacterBody body)
        {
            ChibakuField field = body ? body.GetComponent<ChibakuField>() : null;
            if (!field)
            {
                return 0;
            }
            // The count is taken before Release empties both sets.
            int caught = field.held.Count + field.slowed.Count;
            field.Release();
            // Destroy takes effect at the end of the step; disabled now, the field scans no more.
            field.enabled = false;
            // Destroy triggers OnDestroy, which calls Release again. On empty sets that only
            // re-syncs the count, which is already unchanged.
            Destroy(field);
            return caught;
        }

        private void Release()
        {
            foreach (CharacterBody s in slowed)
            {
                // Each slowed target got one gravity stack from this field, and one stack is
                // removed if still present.
                if (s && s.HasBuff(SasukeBuffs.gravityBuff))
                {
                    s.RemoveBuff(SasukeBuffs.gravityBuff);
                }
            }
            slowed.Clear();
            held.Clear();
            SyncCaught();
        }

        // The HUD stack counts what the field has caught, capped at five.
        private void SyncCaught()
        {
            // Release clears the sets before syncing, so the stack drops to 0 when the field ends.
            int count = Mathf.Min(held.Count + slowed.Count, SasukeStaticValues.chibakuBallMostEnemies);
            // Unchanged counts are not re-sent each tick.
            if (count == shownCaught || !body || !SasukeBuffs.chibakuCaughtBuff || !NetworkServer.active)
            {
                return;
            }
            shownCaught = count;
            body.SetBuffCount(SasukeBuffs.chibakuCaughtBuff.buffIndex, count);
        }

        private void FixedUpdate()
        {
            // Off the server, on losing the body, or on expiry, the field releases everything and
            // removes itself.
            if (!NetworkServer.active || !body || Time.fixedTime > until)
            {
                Release();
                Destroy(this);
                return;
            }

            if (Time.fixedTime >= nextScan)
            {
                nextScan = Time.fixedTime + scanInterval;
                Scan();
            }

            // Dead targets are collected first and removed after the loop, because removing from
            // the dictionary while enumerating it throws.
            gone.Clear();
            foreach (System.Collections.Generic.KeyValuePair<CharacterBody, Vector3> h in held)
            {
                CharacterBody target = h.Key;
                if (!target || !target.healthComponent || !target.healthComponent.alive)
                {
                    gone.Add(target);
                    continue;
                }
                Vector3 want = core + h.Value - target.corePosition;
                // Dividing by at least 0.15 s closes the gap over several ticks. Example: a 3 m
                // gap gives 20 m/s. Gaps beyond 10.5 m hit the 70 m/s cap.
                Vector3 vel = want / Mathf.Max(Time.fixedDeltaTime, 0.15f);
                vel = Vector3.ClampMagnitude(vel, pullSpeed);
                // A grounded CharacterMotor is lifted off the floor first so the pull velocity applies.
                if (target.characterMotor)
                {
                    if (target.characterMotor.isGrounded)
                    {
                        target.characterMotor.Motor.ForceUnground(0.1f);
                    }
                    target.characterMotor.velocity = vel;
                }
                else
                {
                    Rigidbody rb = target.rigidbody;
                    if (rb)
                    {
                        rb.velocity = vel;
                    }
                }
            }
            foreach (CharacterBody dead in gone)
            {
                held.Remove(dead);
            }
            SyncCaught();
        }

        // New victims in range: movable ordinary targets are held at an offset around the core, everything else
        // is slowed. Each takes a stunning hit when caught.
        private void Scan()
        {
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            // Triggers are included so trigger hurtboxes count. One enemy can return several
            // colliders.
            Collider[] inRange = Physics.OverlapSphere(core, radius, LayerIndex.entityPrecise.mask,
                QueryTriggerInteraction.Collide);
            foreach (Collider c in inRange)
            {
                HurtBox hurtBox = c.GetComponent<HurtBox>();
                HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                CharacterBody enemy = health ? health.body : null;
                // The held and slowed checks make each enemy take the catch hit only once per
                // field, even with several hurtboxes in range.
                if (!enemy || enemy == body || !health.alive
                    || held.ContainsKey(enemy) || slowed.Contains(enemy)
                    || !FriendlyFireManager.ShouldDirectHitProceed(health, team))
                {
                    continue;
                }
                if (!enemy.isBoss && !enemy.isChampion && (enemy.characterMotor || enemy.GetComponent<RigidbodyMotor>()))
                {
                    // The slot radius grows with each catch: the 1st target sits at 1 m, the 5th
                    // at 2 m, and the 9th onward at 3 m, in a random direction.
                    held[enemy] = Random.onUnitSphere * Mathf.Min(3f, 1f + 0.25f * held.Count);
                }
                else
                {
                    slowed.Add(enemy);
                    enemy.AddBuff(SasukeBuffs.gravityBuff);
                }
                DamageTypeCombo damageType = DamageTypeCombo.GenericSpecial;
                damageType.damageType |= DamageType.Stun1s;
                DamageInfo impact = new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = SasukeStaticValues.chibakuPullDamageCoefficient * body.damage,
                    crit = body.RollCrit(),
                    position = enemy.corePosition,
                    force = Vector3.zero,
                    procCoefficient = 0.5f,
                    damageType = damageType,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = enemy.mainHurtBox
                };
                health.TakeDamage(impact);
                // TakeDamage does not run on-hit effects, so this call procs them, at a
                // coefficient of 0.5.
                GlobalEventManager.instance.OnHitEnemy(impact, enemy.gameObject);
                SasukeKizuna.ChibakuCaught(body, enemy);
            }

            // Held targets stay stunned for the whole hold.
            foreach (CharacterBody target in held.Keys)
            {
                SetStateOnHurt captive = target ? target.GetComponent<SetStateOnHurt>() : null;
                if (captive && captive.canBeStunned)
                {
                    // A 0.4 s stun renewed every 0.2 s scan never lapses while the target is held.
                    captive.SetStun(0.4f);
                }
            }
        }

        private void OnDestroy()
        {
            Release();
        }
    }
}
