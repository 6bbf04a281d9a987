// Stand-in for KizunaMod's rival fight: rival/mastery registry, the two-phase rival component, arena, leaps, cinematics.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using StandIn;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaRivals
    {
        static readonly Dictionary<string, (bool side, GameObject master)> rivals = new Dictionary<string, (bool, GameObject)>();
        static readonly List<(string body, bool side, Action<CharacterBody, int> addLevels)> masteries = new List<(string, bool, Action<CharacterBody, int>)>();
        static readonly Dictionary<CharacterMaster, bool> spawned = new Dictionary<CharacterMaster, bool>();
        static bool hooked;

        public static void Register(string key, bool side, GameObject masterPrefab) => rivals[key] = (side, masterPrefab);

        public static void RegisterMastery(string bodyName, bool side, Action<CharacterBody, int> addLevels)
        {
            masteries.Add((bodyName, side, addLevels));
            Hook();
        }

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            GlobalEventManager.onCharacterDeathGlobal += OnDeath;
            Stage.onServerStageBegin += stage => KizunaArena.current = null; // an arena lasts one stage
        }

        // Host entry: spawns the rival registered under key at a point as the game would (a live master
        // on the monster team, marked as the boss, spawning its body), in the current arena or a new plain one there.
        public static CharacterBody Spawn(string key, Vector3 at)
        {
            if (!rivals.TryGetValue(key, out var rival) || !rival.master) return null;
            if (KizunaArena.current == null) KizunaArena.current = new KizunaArena { center = at, radius = 60f };
            CharacterMaster master = UnityEngine.Object.Instantiate(rival.master).GetComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Monster;
            master.isBoss = true; // the rival fight is a boss fight
            spawned[master] = rival.side;
            Hook();
            CharacterBody body = master.SpawnBody(at, Quaternion.identity);
            Events.Log("kizuna", $"rival {key} spawns at {at}");
            return body;
        }

        // A defeated rival drops one roll of his boss drop table where he fell (a pickup of the item's model), and
        // gives one mastery level to every live body registered for mastery on its side.
        static void OnDeath(DamageReport report)
        {
            CharacterMaster master = report?.victimBody ? report.victimBody.master : null;
            if (!master || !spawned.TryGetValue(master, out bool side)) return;
            spawned.Remove(master);
            Drop(report.victimBody);
            foreach (var (bodyName, masterySide, addLevels) in masteries)
            {
                if (masterySide != side) continue;
                foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
                    if (Kizuna.Is(body, bodyName) && KizunaKit.Alive(body))
                    {
                        Events.Log("kizuna", $"rival mastery +1 for {bodyName}");
                        addLevels?.Invoke(body, 1);
                    }
            }
        }

        static void Drop(CharacterBody victim)
        {
            DeathRewards rewards = victim.GetComponent<DeathRewards>();
            if (!rewards) return;
            Events.Log("kizuna", $"rival rewards {rewards.goldReward} gold, {rewards.expReward} exp");
            if (!(rewards.bossDropTable is ExplicitPickupDropTable table)) return;
            float total = 0f;
            foreach (var entry in table.pickupEntries) if (entry.pickupDef) total += entry.pickupWeight;
            if (total <= 0f) return;
            float roll = UnityEngine.Random.Range(0f, total);
            foreach (var entry in table.pickupEntries)
            {
                if (!entry.pickupDef || (roll -= entry.pickupWeight) > 0f) continue;
                GameObject model = entry.pickupDef is ItemDef item ? item.pickupModelPrefab : null;
                GameObject pickup = model ? UnityEngine.Object.Instantiate(model, victim.footPosition + Vector3.up, Quaternion.identity) : null;
                Events.Log("drop", $"{victim.name} drops {entry.pickupDef.name} ({table.name}) as {(pickup ? pickup.name : "nothing")} at {victim.footPosition}");
                return;
            }
        }
    }

    // On the rival body: phase 1 can't kill him (its hits are non-lethal) and ends when its bar is spent, then the
    // transition state on "Body" (changing) until PhaseTwo() (or longestChange seconds), then phase 2 on a fresh bar
    // phaseTwoHealth times as long, which can kill him.
    public class KizunaRivalBoss : MonoBehaviour, IOnIncomingDamageServerReceiver
    {
        public SerializableEntityStateType transitionState;
        public string phaseTwoNameToken, phaseTwoSubtitleToken;
        public float phaseTwoHealth = 1f, longestChange = 15f, paceBoost = 1f;
        public bool changing;
        public int phase = 1;

        CharacterBody body;
        float changeAt;

        void Awake() => body = GetComponent<CharacterBody>();

        void FixedUpdate()
        {
            HealthComponent health = body ? body.healthComponent : null;
            if (!health || !health.alive) return;
            if (phase == 1 && !changing && health.health <= 1f)
            {
                changing = true;
                changeAt = Time.fixedTime;
                EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
                Events.Log("kizuna", $"rival {name} changes phase");
                if (machine && transitionState.stateType != null)
                    machine.SetInterruptState((EntityState)Activator.CreateInstance(transitionState.stateType), InterruptPriority.Death);
                else PhaseTwo();
            }
            else if (changing && Time.fixedTime - changeAt > longestChange)
            {
                PhaseTwo();
                EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
                if (machine) machine.SetNextStateToMain();
            }
        }

        public void PhaseTwo()
        {
            if (phase == 2) return;
            phase = 2;
            changing = false;
            if (body)
            {
                if (!string.IsNullOrEmpty(phaseTwoNameToken)) body.baseNameToken = phaseTwoNameToken;
                if (!string.IsNullOrEmpty(phaseTwoSubtitleToken)) body.subtitleNameToken = phaseTwoSubtitleToken;
                body.baseMaxHealth *= phaseTwoHealth;
                body.levelMaxHealth *= phaseTwoHealth;
                body.RecalculateStats();
                if (body.healthComponent) body.healthComponent.Heal(body.healthComponent.fullHealth, default(ProcChainMask), false);
            }
            Events.Log("kizuna", $"rival {name} phase two");
        }

        public void OnIncomingDamageServer(DamageInfo info)
        {
            if (phase == 1) info.damageType.damageType |= DamageType.NonLethal;
        }
    }

    // The active rival arena (a valley floor with an optional pool); the host may set current.
    public class KizunaArena
    {
        public static KizunaArena current;
        public Vector3 center, pool, poolFacing = Vector3.forward, poolGiant, lip;
        public float radius = 60f, poolRadius;

        public bool InPool(Vector3 point, float margin)
        {
            if (poolRadius <= 0f) return false;
            Vector3 off = point - pool;
            off.y = 0f;
            return off.magnitude <= poolRadius + margin && point.y <= pool.y + margin;
        }

        public void MoveDuel(Vector3 at)
        {
            center = at;
            Events.Log("kizuna", $"arena duel moves to {at}");
        }

        public void Tremble(float strength) => Events.Log("kizuna", $"arena trembles {strength}");
    }

    // A planned leap: duration from distance/speed clamped to [shortest, longest], an arc of the given height.
    public struct KizunaLeap
    {
        Vector3 from, to;
        float height;

        public float Duration { get; private set; }

        public static KizunaLeap Plan(Vector3 from, Vector3 to, float speed, float shortest, float longest, float height) =>
            new KizunaLeap
            {
                from = from, to = to, height = height,
                Duration = Mathf.Clamp(Vector3.Distance(from, to) / Mathf.Max(0.01f, speed), shortest, longest),
            };

        public Vector3 At(float t)
        {
            t = Mathf.Clamp01(t);
            return Vector3.Lerp(from, to, t) + Vector3.up * height * 4f * t * (1f - t);
        }
    }

    public static class KizunaBossCinematic
    {
        public enum Kind { Change, RgXerophthalmia }

        static readonly HashSet<CharacterBody> playing = new HashSet<CharacterBody>();

        public static void Play(CharacterBody boss, Kind kind, float seconds, Vector3 camera = default)
        {
            if (boss) playing.Add(boss);
            Events.Log("kizuna", $"cinematic {kind} for {seconds}s");
        }

        public static void Stop(CharacterBody boss)
        {
            if (boss && playing.Remove(boss)) Events.Log("kizuna", "cinematic stops");
        }
    }
}
