/*
 * Server-side combat toolkit for the rival, made of a delay queue plus hit tests, damage,
 * knockback, shake and stun helpers. Init hooks Tick onto the fixed update and clears the queue at
 * each server stage start, so actions passed to After only run once Init has been called. The
 * shape tests (InCircle, InSector, InStrip) are plain predicates that callers hand to Hit as its
 * inside test. Hit walks all bodies, keeps living foes inside the shape, optionally skips anyone
 * already in a shared set, and sends each through TakeDamage and the global hit events. Blast and
 * Away build the knockback functions Hit accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    /// <summary>
    ///     Server-side helpers for the rival's attacks: circles, cones and strips to test
    ///     bodies against, damage, knockback, shakes and stuns. Delayed blows are scheduled
    ///     here rather than in each state, because an entity state can be cancelled out from
    ///     under them.
    /// </summary>
    internal static class RgStrike
    {
        /// <summary>
        /// A queued action and the fixedTime at which it becomes due.
        /// </summary>
        private struct Later
        {
            public float at;
            public Action action;
        }

        /// <summary>
        /// Shared by every caller; emptied at each server stage start so nothing queued on one
        /// stage runs on the next.
        /// </summary>
        private static readonly List<Later> later = new List<Later>();
        /// <summary>
        /// Makes Init idempotent, so Tick and the stage-clear handler are each subscribed once.
        /// </summary>
        private static bool hooked;

        internal static void Init()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            RoR2Application.onFixedUpdate += Tick;
            Stage.onServerStageBegin += _ => later.Clear();
        }

        internal static void After(float seconds, Action action)
        {
            if (!NetworkServer.active || action == null)
            {
                return;
            }
            // Ignored off the server. Example: After(0.5f, a) at fixedTime 10 stores 10.5, and a
            // runs on the first Tick where fixedTime is at least 10.5.
            later.Add(new Later { at = Time.fixedTime + seconds, action = action });
        }

        private static void Tick()
        {
            if (!NetworkServer.active || later.Count == 0)
            {
                return;
            }
            float now = Time.fixedTime;
            // Walks backwards so RemoveAt does not shift entries still to visit. Each entry is
            // removed before it runs, so a throwing action is never retried. Anything an action
            // queues lands past index i and waits for a later tick.
            for (int i = later.Count - 1; i >= 0; i--)
            {
                if (later[i].at > now)
                {
                    continue;
                }
                Action action = later[i].action;
                later.RemoveAt(i);
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    // The failure is only logged, and the loop goes on with the remaining due
                    // actions.
                    Log.Error($"the Rinnegan rival's delayed blow failed: {exception}");
                }
            }
        }

        internal static bool Foe(CharacterBody body, TeamIndex team)
        {
            if (!body || !body.healthComponent || !body.healthComponent.alive)
            {
                return false;
            }
            TeamIndex theirs = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            // A body without a team component counts as None, so it is never a foe. Neutral bodies
            // and the caller's own team are excluded too.
            return theirs != team && theirs != TeamIndex.None && theirs != TeamIndex.Neutral;
        }

        internal static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            return v;
        }

        internal static bool InCircle(Vector3 center, float radius, CharacterBody body, float above = 6f, float below = 4f)
        {
            Vector3 footing = body.footPosition;
            float rise = footing.y - center.y;
            // Both bounds are exclusive. With the defaults, feet 5.9m above the center pass, while
            // 6m above or 4m below fail.
            if (rise >= above || rise <= -below)
            {
                return false;
            }
            // The body's radius adds linearly. Example: radius 10 with a body radius of 1 reaches 11m.
            return Flat(footing - center).sqrMagnitude <= (radius + body.radius) * (radius + body.radius);
        }

        internal static bool InSector(Vector3 apex, Vector3 forward, float radius, float halfAngle, CharacterBody body, float above = 6f)
        {
            // Uses the core rather than the feet, with a fixed 8m lower limit.
            Vector3 to = body.corePosition - apex;
            if (to.y > above || to.y < -8f)
            {
                return false;
            }
            to = Flat(to);
            if (to.sqrMagnitude > (radius + body.radius) * (radius + body.radius))
            {
                return false;
            }
            // Anyone within 2m of the apex (2² = 4) counts whatever the angle, since the direction
            // to them is nearly meaningless there.
            if (to.sqrMagnitude < 4f)
            {
                return true;
            }
            // halfAngle is in degrees on the flat plane, so 45 gives a 90° wedge.
            return Vector3.Angle(Flat(forward), to) <= halfAngle;
        }

        internal static bool InStrip(Vector3 start, Vector3 forward, float length, float halfWidth, CharacterBody body, float above = 6f)
        {
            // Only the horizontal heading matters, normalized so the dot products below are
            // distances in metres.
            forward = Flat(forward).normalized;
            Vector3 to = body.footPosition - start;
            if (to.y > above || to.y < -6f)
            {
                return false;
            }
            // along is the distance ahead of start and across the sideways distance off the centre
            // line. Example: length 20, halfWidth 3 and body radius 1 accept along in (-1, 21) and
            // across below 4.
            float along = Vector3.Dot(Flat(to), forward);
            float across = Mathf.Abs(Vector3.Dot(Flat(to), Vector3.Cross(Vector3.up, forward)));
            return along > -body.radius && along < length + body.radius && across < halfWidth + body.radius;
        }

        /// <summary>Nothing of the world between the point and their core.</summary>
        internal static bool Exposed(Vector3 heart, CharacterBody body)
        {
            // Only world-layer colliders block, and triggers are ignored, so other bodies never
            // hide a target.
            return !Physics.Linecast(heart, body.corePosition, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        /// <summary>Standing on a rock: the world collider within 3m under their feet belongs to an RgRock.</summary>
        internal static bool OnRock(CharacterBody body)
        {
            if (!body)
            {
                return false;
            }
            // Starts 0.5m above the feet so the ray does not begin inside the floor, and reaches
            // 2.5m below them.
            return Physics.Raycast(body.footPosition + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 3f,
                       LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && hit.collider && hit.collider.GetComponentInParent<RgRock>();
        }

        /// <summary>The ground at a point, or the point itself if there is none there.</summary>
        internal static Vector3 Ground(Vector3 at, float above = 3f, float below = 25f)
        {
            // Casts from above metres over the point down through above + below metres; the
            // defaults span 3m up to 25m down.
            if (Physics.Raycast(at + Vector3.up * above, Vector3.down, out RaycastHit hit, above + below,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return at;
        }

        /// <summary>
        ///     Deals damage through the ordinary damage path on the server to every foe inside,
        ///     each at most once per shared set. Returns how many were struck.
        /// </summary>
        internal static int Hit(CharacterBody attacker, Func<CharacterBody, bool> inside, float coefficient, Func<CharacterBody, Vector3> push, DamageTypeCombo type, float proc = 1f, HashSet<HealthComponent> already = null, GameObject effect = null)
        {
            if (!NetworkServer.active || !attacker)
            {
                return 0;
            }
            // An attacker without a team component strikes as Monster.
            TeamIndex team = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Monster;
            int struck = 0;
            // One crit roll covers every body struck by this call.
            bool crit = attacker.RollCrit();
            // Damage can kill or spawn bodies, so the list is copied first.
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList.ToArray())
            {
                if (!Foe(body, team) || !inside(body))
                {
                    continue;
                }
                HealthComponent health = body.healthComponent;
                // Add returns false for a body already struck, so passing one set to several Hit
                // calls limits each foe to one hit overall. A null set means no limit.
                if (already != null && !already.Add(health))
                {
                    continue;
                }
                // Damage scales the attacker's damage stat, e.g. coefficient 2.5 with damage 20
                // gives 50.
                DamageInfo info = new DamageInfo
                {
                    attacker = attacker.gameObject,
                    inflictor = attacker.gameObject,
                    damage = coefficient * attacker.damage,
                    crit = crit,
                    position = body.corePosition,
                    force = push != null ? push(body) : Vector3.zero,
                    procCoefficient = proc,
                    damageType = type,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = body.mainHurtBox
                };
                health.TakeDamage(info);
                // Fired after TakeDamage so on-hit and on-any-hit effects follow the same path as
                // ordinary attacks.
                GlobalEventManager.instance.OnHitEnemy(info, body.gameObject);
                GlobalEventManager.instance.OnHitAll(info, body.gameObject);
                if (effect)
                {
                    // Spawned at each struck body's core and sent to clients.
                    EffectManager.SpawnEffect(effect, new EffectData { origin = body.corePosition, scale = 1.5f }, true);
                }
                struck++;
            }
            return struck;
        }

        internal static int Blast(CharacterBody attacker, Vector3 at, float radius, float coefficient, float force, float lift, DamageTypeCombo type, float proc = 1f)
        {
            // radius also serves as the vertical band both up and down. The push is horizontal
            // away from the centre plus lift, so a body straight above gets only the lift.
            return Hit(attacker, body => InCircle(at, radius, body, radius, radius), coefficient,
                body => Flat(body.corePosition - at).normalized * force + Vector3.up * lift, type, proc);
        }

        /// <summary>Shoves away from a point, forward when the point is straight above or on top of them.</summary>
        internal static Func<CharacterBody, Vector3> Away(Vector3 from, float force, float lift)
        {
            return body =>
            {
                Vector3 between = Flat(body.corePosition - from);
                // Within 0.1m horizontally (0.1² = 0.01) the direction is too unstable, so world
                // forward is used instead.
                Vector3 direction = between.sqrMagnitude > 0.01f ? between.normalized : Vector3.forward;
                return direction * force + Vector3.up * lift;
            };
        }

        /// <summary>One camera shake at a point.</summary>
        internal static void Shake(Vector3 at, float amplitude, float duration, float reach)
        {
            ShakeEmitter.CreateSimpleShakeEmitter(at, new Wave
            {
                amplitude = amplitude * 0.5f,
                frequency = 18f,
                cycleOffset = 0f
            }, duration, reach, true);
        }

        /// <summary>Roots the victim and disables all their skills for the given seconds.</summary>
        internal static void Stun(CharacterBody victim, float seconds)
        {
            if (!NetworkServer.active || !victim)
            {
                return;
            }
            // Both buffs share one duration: Entangle roots and DisableAllSkills blocks every
            // skill.
            victim.AddTimedBuff(RoR2Content.Buffs.Entangle, seconds);
            victim.AddTimedBuff(DLC2Content.Buffs.DisableAllSkills, seconds);
        }

        /// <summary>Every living foe: the players when any are standing, else the others.</summary>
        internal static List<CharacterBody> Foes(TeamIndex team)
        {
            List<CharacterBody> players = new List<CharacterBody>();
            List<CharacterBody> others = new List<CharacterBody>();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!Foe(body, team))
                {
                    continue;
                }
                (body.isPlayerControlled ? players : others).Add(body);
            }
            // Example: two living players and ten monster foes return only the players. Once no
            // player foe is left, the others are returned.
            return players.Count > 0 ? players : others;
        }
    }
}
