using System.Collections.Generic;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components
{
    /// <summary>
    /// Chibaku Tensei pull, server only. For its duration the field scans the radius around the core. Every enemy
    /// found is hit once and then either held or slowed. A held enemy gets a slot around the core, is pulled
    /// toward it each FixedUpdate at a capped speed and is kept stunned. Bosses, champions and bodies without a
    /// motor are not held; they get the Gravity debuff instead, and lose it again when the field ends.
    /// </summary>
    public class ChibakuField : MonoBehaviour
    {
        private const float scanInterval = 0.2f;
        private const float pullSpeed = 70f;

        private CharacterBody body;
        private Vector3 core;
        private float radius;
        private float until;
        private float nextScan;
        private readonly Dictionary<CharacterBody, Vector3> held = new Dictionary<CharacterBody, Vector3>();
        private readonly HashSet<CharacterBody> slowed = new HashSet<CharacterBody>();
        private readonly List<CharacterBody> gone = new List<CharacterBody>();
        private int shownCaught;

        public static void Begin(CharacterBody body, Vector3 core, float radius, float duration)
        {
            if (!NetworkServer.active || !body) return;
            // Only one field per body: a running field is released and removed before the new one
            // starts, so its slowed targets lose the Gravity debuff first.
            End(body);
            var field = body.gameObject.AddComponent<ChibakuField>();
            field.body = body;
            field.core = core;
            field.radius = radius;
            // Measured in fixed time because FixedUpdate compares against Time.fixedTime.
            field.until = Time.fixedTime + duration;
            SasukeKizuna.ChibakuCast(body, core);
        }

        /// <summary>
        /// Returns how many targets were held or slowed, counted before they are released; 0 when
        /// the body has no field.
        /// </summary>
        public static int End(CharacterBody body)
        {
            var field = body ? body.GetComponent<ChibakuField>() : null;
            if (!field) return 0;
            int count = field.held.Count + field.slowed.Count;
            field.Release();
            Destroy(field);
            return count;
        }

        private void Release()
        {
            // The buff is removed once per slowed target, matching the single AddBuff in Scan, and
            // only if it is still there.
            foreach (var other in slowed) if (other && other.HasBuff(SasukeBuffs.gravityBuff)) other.RemoveBuff(SasukeBuffs.gravityBuff);
            slowed.Clear();
            held.Clear();
            SyncCaught();
        }

        private void SyncCaught()
        {
            // The count shown on the caster is capped at 5, which is where RockSize also stops
            // growing.
            int caught = Mathf.Min(held.Count + slowed.Count, 5);
            // Unchanged counts are skipped so the buff count is only set on a change; buff counts
            // are only set on the server.
            if (caught == shownCaught || !body || !SasukeBuffs.chibakuCaughtBuff || !NetworkServer.active) return;
            shownCaught = caught;
            body.SetBuffCount(SasukeBuffs.chibakuCaughtBuff.buffIndex, caught);
        }

        private void FixedUpdate()
        {
            // Also ends when the caster is gone or the client is no longer the server, releasing
            // slowed targets before the component goes.
            if (!NetworkServer.active || !body || Time.fixedTime > until)
            {
                Release();
                Destroy(this);
                return;
            }

            if (Time.fixedTime >= nextScan)
            {
                // Scans run every 0.2 s rather than every physics step, since each scan is an
                // overlap query over the whole radius.
                nextScan = Time.fixedTime + scanInterval;
                Scan();
            }

            // Pull each held body toward its slot, capped so nobody slingshots past it.
            gone.Clear();
            foreach (var pair in held)
            {
                var target = pair.Key;
                // Dead or destroyed targets are collected and removed after the loop, because the
                // dictionary cannot change while it is being iterated.
                if (!target || !target.healthComponent || !target.healthComponent.alive) { gone.Add(target); continue; }
                // Velocity that would close the gap to the slot in one step, but with the step
                // taken as at least 0.15 s; e.g. 9 m away gives 60 m/s, under the 70 m/s cap.
                Vector3 wanted = (core + pair.Value - target.corePosition) / Mathf.Max(Time.fixedDeltaTime, 0.15f);
                wanted = Vector3.ClampMagnitude(wanted, pullSpeed);
                if (target.characterMotor)
                {
                    // A grounded kinematic controller sticks to the ground, so the ground contact is broken first.
                    if (target.characterMotor.isGrounded) target.characterMotor.Motor.ForceUnground(0.1f);
                    target.characterMotor.velocity = wanted;
                }
                else
                {
                    // Bodies without a character motor passed the hold check by having a
                    // RigidbodyMotor, so their rigidbody is driven directly.
                    var rb = target.rigidbody;
                    if (rb) rb.velocity = wanted;
                }
            }
            foreach (var target in gone) held.Remove(target);
            SyncCaught();
        }

        private void Scan()
        {
            // Without a team component the caster counts as TeamIndex.None for the friendly fire
            // check.
            TeamIndex teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            var colliders = Physics.OverlapSphere(core, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            foreach (var collider in colliders)
            {
                var hurtBox = collider.GetComponent<HurtBox>();
                var healthComponent = hurtBox ? hurtBox.healthComponent : null;
                var target = healthComponent ? healthComponent.body : null;
                if (!target || target == body || !healthComponent.alive) continue;
                // Each target is hit only once per field; later scans skip anyone already held or
                // slowed.
                if (held.ContainsKey(target) || slowed.Contains(target)) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(healthComponent, teamIndex)) continue;

                // Only non-boss, non-champion bodies that can be moved are held; everything else
                // is slowed.
                if (!target.isBoss && !target.isChampion && (target.characterMotor || target.GetComponent<RigidbodyMotor>()))
                {
                    // Slot offset in a random direction, its distance growing 0.25 per target
                    // already held from 1 up to 3, so the first held sits 1 from the core and the
                    // ninth and later 3.
                    held[target] = UnityEngine.Random.onUnitSphere * Mathf.Min(3f, 1f + 0.25f * held.Count);
                }
                else
                {
                    slowed.Add(target);
                    target.AddBuff(SasukeBuffs.gravityBuff);
                }

                // Special damage that also carries a 5 s shock.
                var damageType = DamageTypeCombo.GenericSpecial;
                damageType.damageType |= DamageType.Shock5s;
                var damageInfo = new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = 1f * body.damage,
                    crit = body.RollCrit(),
                    position = target.corePosition,
                    force = Vector3.zero,
                    procCoefficient = 0.5f,
                    damageType = damageType,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = target.mainHurtBox,
                };
                healthComponent.TakeDamage(damageInfo);
                // Run the global on-hit handling so item procs fire from this hit as well.
                GlobalEventManager.instance.OnHitEnemy(damageInfo, target.gameObject);
                SasukeKizuna.ChibakuCaught(body, target);
            }
            // Every held target's stun is refreshed at each 0.2 s scan with a 0.4 s stun, so it
            // stays stunned between scans.
            foreach (var target in held.Keys)
            {
                var state = target ? target.GetComponent<SetStateOnHurt>() : null;
                if (state && state.canBeStunned) state.SetStun(0.4f);
            }
        }

        /// <summary>
        /// Also runs on Destroy from End and FixedUpdate; Release is repeatable since the sets are
        /// cleared.
        /// </summary>
        private void OnDestroy() => Release();
    }

    /// <summary>
    /// The Chibaku Tensei rock: a sphere prefab spawned at the core. Its "Rock" child grows in over the hold time,
    /// widens with the number of caught targets (read from the caster's caught-count buff) and spins slowly.
    /// </summary>
    public class ChibakuVisual : MonoBehaviour
    {
        private GameObject sphere;
        /// <summary>The prefab's "Rock" child, which is scaled and spun.</summary>
        private Transform rock;
        private CharacterBody body;
        public Vector3 core;
        private float radius;
        private float grown;
        /// <summary>Current rock scale, eased toward the size for the caught count.</summary>
        private float size;
        private float holdFor;

        public static ChibakuVisual Begin(GameObject bodyObject, Vector3 core, float radius, float holdFor)
        {
            // A body reuses one visual component; calling Begin again replaces its sphere and
            // restarts the growth.
            var vis = bodyObject.GetComponent<ChibakuVisual>();
            if (!vis) vis = bodyObject.AddComponent<ChibakuVisual>();
            vis.Clear();
            vis.core = core;
            vis.radius = radius;
            // At least 0.5 s, which also keeps the growth divisor in Update above zero.
            vis.holdFor = Mathf.Max(0.5f, holdFor);
            vis.grown = 0f;
            vis.body = bodyObject.GetComponent<CharacterBody>();
            vis.size = RockSize(0);
            if (SasukeAssets.chibakuPrefab)
            {
                vis.sphere = Instantiate(SasukeAssets.chibakuPrefab, core, Quaternion.identity);
                vis.rock = vis.sphere.transform.Find("Rock");
            }
            return vis;
        }

        public static ChibakuVisual Of(GameObject bodyObject)
        {
            return bodyObject ? bodyObject.GetComponent<ChibakuVisual>() : null;
        }

        /// <summary>
        /// Rock scale for a number of caught targets; it opens in fixed steps and stops growing at five.
        /// </summary>
        public static float RockSize(int caught) => 4.5f + 1.4f * Mathf.Clamp(caught, 0, 5);

        private void Update()
        {
            if (!sphere || !rock) return;
            // Growth takes the hold time, but never longer than 1.2 s.
            grown = Mathf.Min(1f, grown + Time.deltaTime / Mathf.Min(1.2f, holdFor));
            // The caught count reaches clients through the caster's buff, which the server sets in
            // ChibakuField.
            int caught = body && SasukeBuffs.chibakuCaughtBuff ? body.GetBuffCount(SasukeBuffs.chibakuCaughtBuff) : 0;
            // Frame-rate independent easing toward the target size.
            size = Mathf.Lerp(size, RockSize(caught), 1f - Mathf.Exp(-7f * Time.deltaTime));
            // Starts at a quarter of its size and eases to full as growth completes.
            rock.localScale = Vector3.one * (size * (0.25f + 0.75f * Mathf.SmoothStep(0f, 1f, grown)));
            rock.Rotate(Vector3.up, 20f * Time.deltaTime, Space.Self);
        }

        /// <summary>
        /// Destroys the spawned sphere and forgets it; the component itself stays.
        /// </summary>
        public void Clear()
        {
            if (sphere) Destroy(sphere);
            sphere = null;
            rock = null;
        }

        private void OnDestroy() => Clear();
    }
}
