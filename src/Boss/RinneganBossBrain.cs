using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KizunaMod;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    /// <summary>
    ///     The rival's mind, run on the server. It picks the player to answer for, casts a
    ///     pattern when one is due (each with its own cooldown, never the same one twice
    ///     running), and fills the gaps with basic attacks.
    ///     
    ///     Rinnegan (phase 1): Rocks, Chidori, Swap, Arms, and Indra at set health marks.
    ///     When the target is off his floor, far away or not getting closer, he uses
    ///     Chidori or blinks across.
    ///     Susanoo (phase 2): Low, Wave, Rush, Great, Chidori, Meteors, Wings, and Take below
    ///     half health. Players who stay out of the pool for three seconds are swapped back
    ///     down to it.
    /// </summary>
    public class RinneganBossBrain : MonoBehaviour
    {
        /// <summary>Debug only: the next cast, regardless of order and cooldown.</summary>
        internal static Pattern forced = Pattern.None;

        /// <summary>
        /// None means nothing was chosen; Begin casts nothing for it.
        /// </summary>
        public enum Pattern
        {
            None,
            Rocks,
            Chidori,
            Swap,
            Arms,
            Indra,
            Low,
            Wave,
            Rush,
            Great,
            SusChidori,
            Meteors,
            Wings,
            Take
        }

        /// <summary>
        /// When each pattern may next be cast, in fixed time. A pattern with no entry has never
        /// been cast and counts as ready.
        /// </summary>
        private readonly Dictionary<Pattern, float> ready = new Dictionary<Pattern, float>();

        /// <summary>
        /// One blow against him, credited to the body that answers for it.
        /// </summary>
        private struct Hurt
        {
            public float at;
            public CharacterBody who;
            public float amount;
        }

        /// <summary>
        /// Pruned every tick to the last ten seconds and to bodies that still exist, so Pick only
        /// weighs recent damage.
        /// </summary>
        private readonly List<Hurt> hurts = new List<Hurt>();

        private CharacterBody body;
        private EntityStateMachine machine;
        private KizunaRivalBoss rival;

        /// <summary>
        /// Dropped from the next choice when anything else is on offer.
        /// </summary>
        private Pattern last = Pattern.None;
        private float nextPattern;
        /// <summary>
        /// Set by Begin. Once he is back in his main state, the gap to the next pattern is counted
        /// from then.
        /// </summary>
        private bool patternRunning;

        private bool basicRunning;
        private float nextBasic;

        private float nextLeap;
        /// <summary>
        /// Below zero while he is not stranded.
        /// </summary>
        private float apartSince = -1f;

        /// <summary>
        /// Stuck's record: the target being closed on, the closest marked distance, and when it was
        /// marked.
        /// </summary>
        private CharacterBody walkingAt;
        private float nearest;
        private float nearestAt;

        /// <summary>
        /// Only one body's air time is tracked. Footing restarts the clock whenever a different
        /// body is airborne.
        /// </summary>
        private CharacterBody airborne;
        private float airSince;

        /// <summary>
        /// Passed to each Susanoo slash and never reset.
        /// </summary>
        private int basicStep;

        /// <summary>
        /// Starts at 1, the phase assumed when there is no rival component.
        /// </summary>
        private int lastPhase = 1;

        /// <summary>Set once he is the Susanoo rival: 15m in front of the pool, or where he stood.</summary>
        public Vector3 Home { get; private set; }

        /// <summary>The player he is answering for, or null.</summary>
        public CharacterBody Target => target;

        private CharacterBody target;
        private float pickedAt;
        /// <summary>
        /// How many of RinneganBossValues.indraAt have been spent. Each mark fires once.
        /// </summary>
        private int arrows;
        private bool homeSet;

        // Players out of the pool since, and when each was last swapped back down.
        private readonly Dictionary<CharacterBody, float> upSince = new Dictionary<CharacterBody, float>();
        private readonly Dictionary<CharacterBody, float> sentAt = new Dictionary<CharacterBody, float>();

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            rival = GetComponent<KizunaRivalBoss>();
        }

        private void Start()
        {
            machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            // The first pattern comes 1.5 + 1.8 + 8..11 seconds after Start, so between 11.3s and
            // 14.3s.
            nextPattern = Time.fixedTime + RinneganBossValues.entranceSwapAt + RinneganBossValues.entranceAfter + UnityEngine.Random.Range(RinneganBossValues.gapMin1, RinneganBossValues.gapMax1);
        }

        /// <summary>Records damage dealt to him, credited to a minion's owner where there is one.</summary>
        internal void Hurted(CharacterBody attacker, float amount)
        {
            if (!attacker || amount <= 0f)
            {
                return;
            }
            CharacterMaster master = attacker.master;
            // Minion damage counts toward the owner's body. With no owner, or an owner without a
            // body, it counts toward the attacker.
            CharacterMaster owner = master && master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            CharacterBody who = owner && owner.GetBody() ? owner.GetBody() : attacker;
            hurts.Add(new Hurt { at = Time.fixedTime, who = who, amount = amount });
        }

        /// <summary>The Susanoo rival's stagger, forced through the main state machine.</summary>
        internal void Stagger()
        {
            if (!NetworkServer.active || !machine)
            {
                return;
            }
            // No stagger while the rival is changing phase.
            if (rival && rival.changing)
            {
                return;
            }
            if (!RinneganBoss.IsSusanoo(body) || !body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }
            // Pain priority cuts into states that would refuse the Skill priority used by Do.
            machine.SetInterruptState(new RgSusStagger(), InterruptPriority.Pain);
        }

        private TeamIndex Team => body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Monster;

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive)
            {
                return;
            }
            if (!machine)
            {
                // Looked up again in case Start ran before the "Body" machine existed.
                machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            }

            float now = Time.fixedTime;
            hurts.RemoveAll(h => now - h.at > RinneganBossValues.damageMemory || !h.who);

            // The rival's phase; the Susanoo state is the body.
            int kizunaPhase = rival ? rival.phase : 1;
            bool susanoo = kizunaPhase >= 2;

            // Home is fixed the first time he is Susanoo, in front of the pool if there is one.
            if (!homeSet && RinneganBoss.IsSusanoo(body))
            {
                homeSet = true;
                KizunaArena arena = KizunaArena.current;
                Home = arena != null && arena.poolRadius > 0f
                    ? arena.poolGiant + arena.poolFacing * RinneganBossValues.homeAhead
                    : body.footPosition;
            }

            // Runs before the busy check below, so players are swapped back even while he is
            // mid-pattern.
            if (susanoo && !(rival && rival.changing))
            {
                SendDown(now);
            }

            // While a state is running or queued, during immunity, or with every AI off, he
            // decides nothing. The bookkeeping below therefore runs only after a state has ended.
            if (!machine || (rival && rival.changing) || machine.IsInMainState() == false || machine.HasPendingState() ||
                body.HasBuff(RoR2Content.Buffs.Immune) || !AiOn())
            {
                return;
            }

            // On a phase change, the running flags are dropped so no end-of-pattern delay is
            // added. Patterns and leaps then wait 3s, basics 1.5s.
            if (kizunaPhase != lastPhase)
            {
                lastPhase = kizunaPhase;
                patternRunning = false;
                basicRunning = false;
                apartSince = -1f;
                nextPattern = now + RinneganBossValues.phaseTwoBreath;
                nextBasic = now + RinneganBossValues.basicRest;
                nextLeap = now + RinneganBossValues.phaseTwoBreath;
            }

            // Reaching here with the flag set means the pattern has ended. The next one waits
            // 7–10s as Susanoo, or 8–11s before that. Basics wait at least 1.5s.
            if (patternRunning)
            {
                patternRunning = false;
                nextPattern = now + (susanoo ? UnityEngine.Random.Range(RinneganBossValues.gapMin2, RinneganBossValues.gapMax2) : UnityEngine.Random.Range(RinneganBossValues.gapMin1, RinneganBossValues.gapMax1));
                nextBasic = Mathf.Max(nextBasic, now + RinneganBossValues.patternRest);
            }
            if (basicRunning)
            {
                basicRunning = false;
                nextBasic = Mathf.Max(nextBasic, now + RinneganBossValues.basicRest);
            }

            target = Pick(now);
            Aim(target);
            if (!target)
            {
                return; // no one to answer for: stands and does nothing.
            }

            if (susanoo)
            {
                Susanoo(now);
            }
            else
            {
                Rinnegan(now);
            }
        }

        private void Rinnegan(float now)
        {
            float life = Life();
            // One mark per tick. If health falls past two marks at once, the second fires on a
            // later tick once he is back in his main state. Indra skips the cooldown check and the
            // not-twice rule.
            if (arrows < RinneganBossValues.indraAt.Length && life <= RinneganBossValues.indraAt[arrows])
            {
                arrows++;
                Begin(Pattern.Indra, now);
                return;
            }

            Vector3 aimAt;
            // False when the target has been airborne for over three seconds, or has no floor
            // under them. He is then never counted as stranded.
            bool aim = Footing(target, now, out aimAt);
            float distance = RgStrike.Flat(aimAt - body.footPosition).magnitude;

            // The same floor he fights on, give or take the body's own height.
            bool floor = Mathf.Abs(aimAt.y - body.footPosition.y) <= RinneganBossValues.levelHeight;

            // Off his floor, more than 30m away, or not getting any closer: after 1.2s of
            // that he closes the gap.
            bool stranded = aim && (!floor || distance > RinneganBossValues.chaseDistance || Stuck(now, distance));
            if (!stranded)
            {
                apartSince = -1f;
            }
            else if (apartSince < 0f)
            {
                apartSince = now;
            }
            else if (now - apartSince >= RinneganBossValues.chaseDelay && now >= nextLeap)
            {
                apartSince = -1f;

                // On his floor, Chidori closes it when it is ready.
                if (floor)
                {
                    // Chidori takes its own 12s cooldown through Begin and leaves nextLeap as it
                    // was.
                    if (Ready(Pattern.Chidori, now))
                    {
                        Begin(Pattern.Chidori, now);
                    }
                    else
                    {
                        nextLeap = now + RinneganBossValues.chaseCooldown;
                        Do(new RgBossBlink { destination = aimAt, target = target.gameObject });
                    }
                    return;
                }
                nextLeap = now + RinneganBossValues.chaseCooldown;

                // Off his floor: the blink across.
                Do(new RgBossBlink { destination = aimAt, target = target.gameObject });
                return;
            }

            if (forced != Pattern.None || now >= nextPattern)
            {
                // A forced pattern ignores cooldown and the not-twice rule, but Begin still starts
                // its cooldown.
                Pattern chosen = forced != Pattern.None ? forced : ChooseRinnegan(now, distance);
                forced = Pattern.None;
                // With nothing ready, nextPattern is left as it is, so the choice is tried again
                // every tick.
                if (chosen != Pattern.None)
                {
                    Begin(chosen, now);
                    return;
                }
            }

            if (!floor)
            {
                return;
            }
            // Basic range is 9m plus the target's radius.
            if (distance >= RinneganBossValues.basicReach + target.radius || now < nextBasic)
            {
                return;
            }
            basicRunning = true;
            Do(new RgBossCombo { target = target.gameObject });
        }

        private void Susanoo(float now)
        {
            // Unlike phase 1, this measures to the target's feet even while they are airborne.
            float distance = RgStrike.Flat(target.footPosition - body.footPosition).magnitude;

            if (forced != Pattern.None || now >= nextPattern)
            {
                Pattern chosen = forced != Pattern.None ? forced : ChooseSusanoo(now, distance);
                forced = Pattern.None;
                if (chosen != Pattern.None)
                {
                    Begin(chosen, now);
                    return;
                }
            }

            // A swing needs them in front: within 26m, and ahead of him.
            Vector3 facing = body.characterDirection
                ? RgStrike.Flat(body.characterDirection.forward)
                : body.transform.forward;
            // A target beside or behind him gets no swing.
            if (Vector3.Dot(RgStrike.Flat(target.footPosition - body.footPosition), facing) <= 0f)
            {
                return;
            }
            if (distance >= RinneganBossValues.slashRadius + target.radius || now < nextBasic)
            {
                return;
            }
            basicRunning = true;
            // Example: the first three swings get steps 0, 1 and 2.
            Do(new RgSusSlash { step = basicStep++, target = target.gameObject });
        }

        // =================================================================
        //  Choosing a pattern
        // =================================================================

        private RinneganBossBrain.Pattern ChooseRinnegan(float now, float distance)
        {
            // Rocks works at any range. Chidori needs 8m or more, Swap 15m or more, and Arms 16m
            // or less.
            List<Pattern> pool = new List<Pattern>();
            if (Ready(Pattern.Rocks, now))
            {
                pool.Add(Pattern.Rocks);
            }
            if (Ready(Pattern.Chidori, now) && distance >= 8f)
            {
                pool.Add(Pattern.Chidori);
            }
            if (Ready(Pattern.Swap, now) && distance >= RinneganBossValues.swapMinDistance)
            {
                pool.Add(Pattern.Swap);
            }
            if (Ready(Pattern.Arms, now) && distance <= 16f)
            {
                pool.Add(Pattern.Arms);
            }
            // Never the same one twice running, unless it is the only one.
            if (pool.Count > 1)
            {
                pool.Remove(last);
            }
            // Random.Range with ints excludes the upper bound, so every entry in the pool can be
            // picked.
            return pool.Count > 0 ? pool[UnityEngine.Random.Range(0, pool.Count)] : Pattern.None;
        }

        private RinneganBossBrain.Pattern ChooseSusanoo(float now, float distance)
        {
            List<Pattern> pool = new List<Pattern>();
            // Take is offered only at or below half health.
            if (Life() <= RinneganBossValues.takeBelow && Ready(Pattern.Take, now))
            {
                pool.Add(Pattern.Take);
            }
            if (Ready(Pattern.Meteors, now))
            {
                pool.Add(Pattern.Meteors);
            }
            if (Ready(Pattern.Wings, now) && SomeoneInWater())
            {
                pool.Add(Pattern.Wings);
            }
            if (Ready(Pattern.Low, now) && distance <= RinneganBossValues.lowRadius)
            {
                pool.Add(Pattern.Low);
            }
            if (Ready(Pattern.Wave, now))
            {
                pool.Add(Pattern.Wave);
            }
            if (Ready(Pattern.Rush, now))
            {
                pool.Add(Pattern.Rush);
            }
            if (Ready(Pattern.Great, now))
            {
                pool.Add(Pattern.Great);
            }
            if (Ready(Pattern.SusChidori, now) && distance >= 20f)
            {
                pool.Add(Pattern.SusChidori);
            }
            if (pool.Count > 1)
            {
                pool.Remove(last);
            }
            return pool.Count > 0 ? pool[UnityEngine.Random.Range(0, pool.Count)] : Pattern.None;
        }

        /// <summary>Anyone standing in the pool and not on a rock. With no pool, always true.</summary>
        private bool SomeoneInWater()
        {
            KizunaArena arena = KizunaArena.current;
            // With no pool, Wings is never held back for want of someone in the water.
            if (arena == null || arena.poolRadius <= 0f)
            {
                return true;
            }
            foreach (CharacterBody foe in RgStrike.Foes(Team))
            {
                if (arena.InPool(foe.footPosition, 2f) && !RgStrike.OnRock(foe))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     A player who has been out of the pool for three seconds is swapped back down to a
        ///     spread point on the stage in front of it, at most once every six seconds each.
        /// </summary>
        private void SendDown(float now)
        {
            KizunaArena arena = KizunaArena.current;
            if (arena == null || arena.poolRadius <= 0f)
            {
                return;
            }

            foreach (CharacterBody foe in RgStrike.Foes(Team))
            {
                // Only player-controlled foes are swapped.
                if (!foe.isPlayerControlled)
                {
                    continue;
                }
                if (arena.InPool(foe.footPosition, 6f))
                {
                    upSince.Remove(foe);
                    continue;
                }
                // The first tick out of the pool only starts the clock.
                if (!upSince.TryGetValue(foe, out float since))
                {
                    upSince[foe] = now;
                    continue;
                }
                if (now - since < RinneganBossValues.upTime)
                {
                    continue;
                }
                // Each player is sent down at most once every six seconds.
                if (sentAt.TryGetValue(foe, out float last) && now - last < RinneganBossValues.upCooldown)
                {
                    continue;
                }
                sentAt[foe] = now;
                upSince.Remove(foe);

                // A random point across the stage, 30m out from Home (or the pool).
                Vector3 across = Vector3.Cross(Vector3.up, arena.poolFacing) * UnityEngine.Random.Range(-15f, 15f);
                // Once Home is set this lands 45m out from poolGiant (15 + 30), otherwise 30m out.
                // The ray starts 15m above and reaches 30m below. With no ground hit, the raw
                // point is used.
                Vector3 stage = RgStrike.Ground((homeSet ? Home : arena.poolGiant) + arena.poolFacing * RinneganBossValues.poolSpread + across, 15f, 30f);
                if (SasukeAssets.swapEffect)
                {
                    EffectManager.SpawnEffect(
                        SasukeAssets.swapEffect,
                        new EffectData { origin = foe.corePosition, scale = 2f },
                        true);
                    EffectManager.SpawnEffect(
                        SasukeAssets.swapEffect,
                        new EffectData { origin = stage + Vector3.up, scale = 2f },
                        true);
                }
                TeleportHelper.TeleportBody(foe, stage);
                Log.Info($"the Rinnegan rival swaps {foe.GetDisplayName()} back down to the pool");
            }
        }

        /// <summary>
        ///     Where to aim for a body: their feet when grounded, the floor under them during
        ///     their first three seconds in the air, and false after that or with no floor within 200m.
        /// </summary>
        private bool Footing(CharacterBody of, float now, out Vector3 ground)
        {
            // A grounded body clears the air record, so the next jump starts a fresh three
            // seconds.
            ground = of.footPosition;
            CharacterMotor motor = of.characterMotor;
            if (motor && motor.isGrounded)
            {
                airborne = null;
                return true;
            }
            if (airborne != of)
            {
                airborne = of;
                airSince = now;
            }
            if (now - airSince > RinneganBossValues.airSettle)
            {
                return false; // no floor to aim at.
            }
            // The ray starts half a metre above the feet so a floor right under them is not
            // missed.
            if (!Physics.Raycast(of.footPosition + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 200f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            ground = hit.point;
            return true;
        }

        /// <summary>
        ///     The gap has stopped closing: more than 12m away and not 2m closer than the
        ///     nearest it has been for over three seconds.
        /// </summary>
        private bool Stuck(float now, float distance)
        {
            // Example: nearest 20m, now 17.9m marks a new nearest. At 18.5m nothing is marked, and
            // after over 3s beyond 12m he counts as stuck.
            if (walkingAt != target || distance < nearest - 2f)
            {
                walkingAt = target;
                nearest = distance;
                nearestAt = now;
                return false;
            }
            return distance > 12f && now - nearestAt > RinneganBossValues.stuckTime;
        }

        /// <summary>Whether any of his master's AIs is enabled; with none, nothing is cast.</summary>
        private bool AiOn()
        {
            CharacterMaster master = body.master;
            if (!master)
            {
                return false;
            }
            foreach (BaseAI ai in master.GetComponents<BaseAI>())
            {
                if (ai.enabled)
                {
                    return true;
                }
            }
            return false;
        }

        private void Do(EntityState state)
        {
            // Any action restarts Stuck's record.
            walkingAt = null;
            machine.SetInterruptState(state, InterruptPriority.Skill);
        }

        /// <summary>
        ///     The player with the most damage dealt to him over the last ten seconds, or the
        ///     closest one if no one has been hitting him.
        /// </summary>
        private CharacterBody Pick(float now)
        {
            TeamIndex team = Team;
            Dictionary<CharacterBody, float> taken = new Dictionary<CharacterBody, float>();
            // Blows from bodies that are dead or no longer foes are left out.
            foreach (Hurt hurt in hurts)
            {
                if (RgStrike.Foe(hurt.who, team))
                {
                    taken.TryGetValue(hurt.who, out float sum);
                    taken[hurt.who] = sum + hurt.amount;
                }
            }

            CharacterBody biggest = null;
            // Starting at zero means only a positive total can win.
            float most = 0f;
            foreach (KeyValuePair<CharacterBody, float> pair in taken)
            {
                if (pair.Value > most)
                {
                    most = pair.Value;
                    biggest = pair.Key;
                }
            }
            if (biggest == null)
            {
                // The nearest player first, else the nearest other foe.
                biggest = Nearest(true) ?? Nearest(false);
            }

            // Stays on the current target for at least 4s, and while someone is hitting him and
            // they have dealt at least 60% of the top damage.
            if (target && biggest != target && RgStrike.Foe(target, team))
            {
                taken.TryGetValue(target, out float current);
                if (now - pickedAt < RinneganBossValues.targetHold || (most > 0f && current >= most * RinneganBossValues.targetSwitchShare))
                {
                    return target;
                }
            }
            // The 4s hold runs from the switch, not from each time the target is kept.
            if (biggest != target)
            {
                pickedAt = now;
            }
            return biggest;
        }

        private CharacterBody Nearest(bool players)
        {
            TeamIndex team = Team;
            CharacterBody best = null;
            float bestSq = float.PositiveInfinity;
            foreach (CharacterBody candidate in CharacterBody.readOnlyInstancesList)
            {
                if (!RgStrike.Foe(candidate, team))
                {
                    continue;
                }
                if (players && !candidate.isPlayerControlled)
                {
                    continue;
                }
                // Measured in 3D between cores, unlike the flat distances used for ranges.
                float sq = (candidate.corePosition - body.corePosition).sqrMagnitude;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    best = candidate;
                }
            }
            return best;
        }

        /// <summary>Points every AI on his master at the chosen target and keeps its attention there.</summary>
        private void Aim(CharacterBody at)
        {
            CharacterMaster master = body.master;
            if (!master || !at)
            {
                return;
            }
            foreach (BaseAI ai in master.GetComponents<BaseAI>())
            {
                if (ai.currentEnemy.gameObject != at.gameObject)
                {
                    ai.currentEnemy.gameObject = at.gameObject;
                    ai.currentEnemy.bestHurtBox = at.mainHurtBox;
                }
                // Refreshed every tick so the AI's attention never runs out on the chosen target.
                ai.enemyAttention = ai.enemyAttentionDuration;
            }
        }

        // =================================================================
        //  Patterns
        // =================================================================

        private bool Ready(Pattern pattern, float now)
        {
            return !ready.TryGetValue(pattern, out float until) || now >= until;
        }

        private float Life()
        {
            HealthComponent health = body.healthComponent;
            // Zero full health reads as full life, which keeps Indra marks and Take from firing.
            return health.fullHealth > 0f ? health.health / health.fullHealth : 1f;
        }

        /// <summary>Seconds before a pattern can be cast again.</summary>
        private static float Cooldown(Pattern pattern)
        {
            switch (pattern)
            {
                case Pattern.Rocks:
                    return RinneganBossValues.rocksCooldown;
                case Pattern.Chidori:
                    return RinneganBossValues.chidoriCooldown;
                case Pattern.Swap:
                    return RinneganBossValues.swapCooldown;
                case Pattern.Arms:
                    return RinneganBossValues.armsCooldown;
                case Pattern.Low:
                    return RinneganBossValues.lowCooldown;
                case Pattern.Wave:
                    return RinneganBossValues.waveCooldown;
                case Pattern.Rush:
                    return RinneganBossValues.rushCooldown;
                case Pattern.Great:
                    return RinneganBossValues.greatCooldown;
                case Pattern.SusChidori:
                    return RinneganBossValues.chidoriSusCooldown;
                case Pattern.Meteors:
                    return RinneganBossValues.meteorsCooldown;
                case Pattern.Wings:
                    return RinneganBossValues.wingsCooldown;
                case Pattern.Take:
                    return RinneganBossValues.takeCooldown;
                default:
                    // Covers Indra and None.
                    return 5f;
            }
        }

        private void Begin(Pattern pattern, float now)
        {
            // The cooldown runs from the start of the cast, not its end.
            ready[pattern] = now + Cooldown(pattern);
            last = pattern;
            patternRunning = true;
            // With no target, states get null.
            GameObject at = target ? target.gameObject : null;

            EntityState state;
            switch (pattern)
            {
                case Pattern.Rocks:
                    state = new RgBossRocks { target = at };
                    break;
                case Pattern.Chidori:
                    state = new RgBossChidori { target = at };
                    break;
                case Pattern.Swap:
                    state = new RgBossSwap { target = at };
                    break;
                case Pattern.Arms:
                    state = new RgBossArms { target = at };
                    break;
                case Pattern.Indra:
                    state = new RgBossIndra { target = at };
                    break;
                case Pattern.Low:
                    state = new RgSusLow { target = at };
                    break;
                case Pattern.Wave:
                    state = new RgSusWave { target = at };
                    break;
                case Pattern.Rush:
                    state = new RgSusRush { target = at };
                    break;
                case Pattern.Great:
                    state = new RgSusGreat { target = at };
                    break;
                case Pattern.SusChidori:
                    state = new RgSusChidori { target = at };
                    break;
                case Pattern.Meteors:
                    state = new RgSusMeteors { target = at };
                    break;
                case Pattern.Wings:
                    state = new RgSusWings { target = at };
                    break;
                case Pattern.Take:
                    state = new RgSusTake { target = at };
                    break;
                default:
                    return;
            }
            Log.Info($"the Rinnegan rival: {pattern} at {(target ? target.GetDisplayName() : "no one")}");
            Do(state);
        }
    }
}
