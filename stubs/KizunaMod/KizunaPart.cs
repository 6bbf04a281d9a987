// Stand-in for KizunaMod's duo-combo half (a Body-machine state run from a combo table), its shared geometry and damage marks.
using System.Collections.Generic;
using EntityStates;
using R2API;
using RoR2;
using StandIn;
using UnityEngine;

namespace KizunaMod
{
    public abstract class KizunaPart : BaseState
    {
        public KizunaCombo combo;
        public Vector3 target, forward = Vector3.forward, right = Vector3.right;

        readonly HashSet<string> passed = new HashSet<string>();
        Vector3 hoverAt;
        float hoveredAge = -1f;

        public override void OnEnter()
        {
            base.OnEnter();
            Events.Log("kizuna", $"{Kizuna.NameOf(characterBody)} enters {GetType().Name} ({combo?.name ?? "no combo"})");
        }

        // The state ends on the tick after the combo's last time has passed (at once without a combo).
        public override void FixedUpdate()
        {
            bool over = combo == null || fixedAge > combo.end;
            base.FixedUpdate();
            if (over && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        protected bool Passed(string key)
        {
            if (combo == null || passed.Contains(key) || fixedAge < combo[key]) return false;
            passed.Add(key);
            return true;
        }

        protected Vector3 Frame(float side, float along, float up = 0f) =>
            target + right * side + forward * along + Vector3.up * up;

        protected void Hold()
        {
            if (!isAuthority || !characterMotor) return;
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = Vector3.zero;
        }

        // Still in the air: pinned where the hover began (or where Appear last put him).
        protected void Hover()
        {
            if (hoveredAge < 0f || fixedAge - hoveredAge > 2f * Time.fixedDeltaTime) hoverAt = characterBody.footPosition;
            hoveredAge = fixedAge;
            Place(hoverAt, true);
        }

        protected void MoveToward(Vector3 point, float speed) => Drive(point, speed);

        protected void Track(Vector3 point, float speed) => Drive(point, speed);

        // Moves the feet toward the point by at most speed x dt this tick (placed, not left to the motor's braking).
        void Drive(Vector3 point, float speed)
        {
            hoveredAge = -1f;
            Vector3 feet = characterBody.footPosition, to = point - feet;
            float step = speed * Time.fixedDeltaTime;
            Vector3 next = to.magnitude <= step ? point : feet + to.normalized * step;
            Place(next, next.y - Kizuna.Ground(next, 0.1f, 50f).y > 0.2f);
        }

        protected Vector3 Appear(Vector3 feet)
        {
            Vector3 at = Kizuna.Ground(feet, 2f, 4f);
            hoveredAge = -1f;
            Place(at, at.y - Kizuna.Ground(at, 0.1f, 50f).y > 0.2f);
            return at;
        }

        void Place(Vector3 feet, bool airborne)
        {
            if (!isAuthority) return;
            Vector3 position = feet + (transform.position - characterBody.footPosition);
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.velocity = Vector3.zero;
            }
            if (characterMotor && characterMotor.Motor)
            {
                characterMotor.Motor.SetPosition(position, false);
                if (airborne) characterMotor.Motor.ForceUnground(Time.fixedDeltaTime);
            }
            else transform.position = position;
        }

        protected void Face(Vector3 dir)
        {
            dir = Kizuna.Level(dir, forward);
            if (characterDirection) characterDirection.forward = dir;
        }

        // The finisher: at the target, the combo's radius, damage = damageStat x the combo's "damage".
        protected BlastAttack FinalBlast(DamageTypeCombo type) => new BlastAttack
        {
            attacker = gameObject,
            inflictor = gameObject,
            teamIndex = Kizuna.TeamOf(characterBody),
            position = target + Vector3.up,
            radius = combo != null ? combo.radius : 8f,
            baseDamage = damageStat * (combo != null ? combo["damage"] : 1f),
            crit = characterBody.RollCrit(),
            damageType = type,
            procCoefficient = 1f,
            falloffModel = BlastAttack.FalloffModel.None,
        };
    }

    // Points both partners compute alike from (combo, target, forward).
    public static class KizunaCombos
    {
        static Vector3 Right(Vector3 forward) => Vector3.Cross(Vector3.up, forward).normalized;

        public static Vector3 SwapStand(KizunaCombo combo, Vector3 target, Vector3 forward, bool other = false) =>
            Kizuna.Ground(target + Right(forward) * combo["standSide"] * (other ? 1f : -1f) - forward * combo["standDistance"], 3f, 6f);

        public static Vector3 SwapBehind(KizunaCombo combo, Vector3 target, Vector3 forward) =>
            Kizuna.Ground(target + forward * combo["behindDistance"], 3f, 6f);

        public static Vector3 SwapOver(KizunaCombo combo, Vector3 target) => target + Vector3.up * combo["overHeight"];

        public static Vector3 ExecutionBehind(KizunaCombo combo, Vector3 target, Vector3 forward) =>
            Kizuna.Ground(target + forward * combo["behindDistance"], 3f, 6f);

        public static int ExecutionCount(KizunaCombo combo) => Mathf.Max(1, Mathf.RoundToInt(combo["swaps"]));

        // Swaps spread evenly between the eye and the chidori.
        public static float ExecutionTime(KizunaCombo combo, int k) =>
            combo["eye"] + (k + 1) * (combo["chidori"] - combo["eye"]) / (ExecutionCount(combo) + 1);

        // Around the target, a quarter turn apart, starting on the partners' side.
        public static Vector3 ExecutionSpot(KizunaCombo combo, Vector3 target, Vector3 forward, int k) =>
            Kizuna.Ground(target + Quaternion.AngleAxis(45f + 90f * k, Vector3.up) * -forward * combo["swapRing"], 3f, 6f);

        // Round r's thrust starts on a ring around the target, spread over the rounds; the other
        // partner takes the opposite spots.
        public static Vector3 OutOfTimeSpot(KizunaCombo combo, Vector3 target, Vector3 forward, int round, bool other)
        {
            int rounds = Mathf.Max(1, Mathf.RoundToInt(combo["rounds"]));
            float angle = (other ? 180f : 0f) + 30f + round * 360f / rounds;
            return Kizuna.Ground(target + Quaternion.AngleAxis(angle, Vector3.up) * -forward * combo["thrustDistance"], 3f, 6f);
        }

        public static Vector3 MoonCore(KizunaCombo combo, Vector3 target) => target + Vector3.up * combo["moonHeight"];

        // Still over the target until the fall, then down onto it (accelerating) by the impact.
        public static Vector3 MoonAt(KizunaCombo combo, Vector3 target, float age)
        {
            Vector3 core = MoonCore(combo, target);
            if (age <= combo["fall"]) return core;
            float t = Mathf.Clamp01((age - combo["fall"]) / Mathf.Max(0.05f, combo["impact"] - combo["fall"]));
            return Vector3.Lerp(core, target + Vector3.up * combo["moonSize"] * 0.5f, t * t);
        }
    }

    // Damage marks; longStun stuns whatever the marked attack damages for a long while.
    public static class KizunaMarks
    {
        const float longStunSeconds = 3f;
        public static readonly DamageAPI.ModdedDamageType longStun;

        static KizunaMarks()
        {
            longStun = DamageAPI.ReserveDamageType();
            GlobalEventManager.onServerDamageDealt += report =>
            {
                CharacterBody victim = report?.victimBody;
                if (report?.damageInfo == null || !victim || !report.damageInfo.HasModdedDamageType(longStun)) return;
                SetStateOnHurt hurt = victim.GetComponent<SetStateOnHurt>();
                if (!hurt || !hurt.canBeStunned || !KizunaKit.Alive(victim)) return;
                hurt.SetStun(longStunSeconds);
                Events.Log("kizuna", $"long stun on {victim.name}");
            };
        }

        public static void Mark(BlastAttack blast, DamageAPI.ModdedDamageType mark) => DamageAPI.AddModdedDamageType(blast, mark);
    }
}
