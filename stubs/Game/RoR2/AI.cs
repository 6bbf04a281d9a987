// Stand-in for the game's monster AI: BaseAI picks an enemy and the first fitting AISkillDriver each step, then steers/aims/presses on the body's InputBankTest.
using System;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }
        public enum ButtonPressType { Hold, Abstain, TapContinuous }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresOnGround;
        /// <summary>
        /// Never read in this stub, and neither is activationRequiresAimTargetLoS, so both have no
        /// effect; the game's BaseAI checks them when choosing and firing a driver.
        /// </summary>
        public bool selectionRequiresAimTarget;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public bool activationRequiresTargetLoS;
        public bool activationRequiresAimTargetLoS;
        public bool activationRequiresAimConfirmation;
        public MovementType movementType = MovementType.ChaseMoveTarget;
        public float moveInputScale = 1f;
        public AimType aimType = AimType.AtMoveTarget;
        public ButtonPressType buttonPressType;
        public float driverUpdateTimerOverride = -1f;
        public int timesSelected { get; internal set; }
    }

    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public GameObject gameObject;
            public HurtBox bestHurtBox;
            public CharacterBody characterBody => gameObject ? gameObject.GetComponent<CharacterBody>() : null;
        }

        public EntityStates.SerializableEntityStateType scanState;
        /// <summary>
        /// Not read in this stub: the aim turns toward its goal at a flat aimVectorMaxSpeed degrees
        /// per second with no damping, whereas the game smooths the aim over this time.
        /// </summary>
        public float aimVectorDampTime = 0.2f;
        public float aimVectorMaxSpeed = 360f;
        public bool fullVision;
        /// <summary>
        /// Not read in this stub, and neither is scanState; the game uses this flag to keep the AI
        /// from turning on allies that hurt it.
        /// </summary>
        public bool neverRetaliateFriendlies;
        public float enemyAttentionDuration = 5f;
        public float enemyAttention;
        public Target currentEnemy = new Target();
        public AISkillDriver skillDriverEvaluation { get; private set; }
        public CharacterMaster master => GetComponent<CharacterMaster>();
        public CharacterBody body => master ? master.GetBody() : null;

        private const float defaultDriverUpdateInterval = 0.1667f;
        private float driverTimer;
        private bool tapState;

        private void Awake()
        {
            currentEnemy = new Target();
            skillDriverEvaluation = null;
        }

        private void FixedUpdate()
        {
            var b = body;
            if (!b || !b.healthComponent || !b.healthComponent.alive) return;
            var bank = b.GetComponent<InputBankTest>();
            if (!bank) return;
            float dt = Time.fixedDeltaTime;

            enemyAttention -= dt;
            var enemy = currentEnemy.characterBody;
            if (!enemy || !enemy.healthComponent || !enemy.healthComponent.alive || enemyAttention <= 0f) FindEnemy(b);
            enemy = currentEnemy.characterBody;

            driverTimer -= dt;
            if (driverTimer <= 0f || (skillDriverEvaluation && !DriverFits(skillDriverEvaluation, b, enemy)))
            {
                var chosen = ChooseDriver(b, enemy);
                if (chosen != skillDriverEvaluation && chosen) chosen.timesSelected++;
                if (chosen != skillDriverEvaluation && chosen && chosen.skillSlot != SkillSlot.None)
                    StandIn.Events.Log("ai", $"{b.name} picks {chosen.customName} ({(enemy ? (enemy.corePosition - b.corePosition).magnitude : 0f):0.#} m)");
                skillDriverEvaluation = chosen;
                driverTimer = chosen && chosen.driverUpdateTimerOverride >= 0f ? chosen.driverUpdateTimerOverride : defaultDriverUpdateInterval;
            }
            Drive(b, bank, enemy, skillDriverEvaluation, dt);
        }

        /// <summary>
        /// In this stub the enemy is simply the nearest living body on any other non-neutral team,
        /// with no line-of-sight or vision test and no switch to whoever attacked it; the game's
        /// BaseAI finds enemies with a search that can require line of sight.
        /// </summary>
        private void FindEnemy(CharacterBody self)
        {
            var team = self.teamComponent ? self.teamComponent.teamIndex : TeamIndex.None;
            CharacterBody best = null;
            float bestDist = float.PositiveInfinity;
            foreach (var other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == self || !other.healthComponent || !other.healthComponent.alive) continue;
                var otherTeam = other.teamComponent ? other.teamComponent.teamIndex : TeamIndex.None;
                if (otherTeam == team || otherTeam == TeamIndex.None || otherTeam == TeamIndex.Neutral) continue;
                float d = (other.corePosition - self.corePosition).sqrMagnitude;
                if (d < bestDist) { bestDist = d; best = other; }
            }
            currentEnemy.gameObject = best ? best.gameObject : null;
            currentEnemy.bestHurtBox = best ? best.mainHurtBox : null;
            enemyAttention = enemyAttentionDuration;
        }

        private AISkillDriver ChooseDriver(CharacterBody self, CharacterBody enemy)
        {
            foreach (var d in GetComponents<AISkillDriver>())
                if (d.enabled && DriverFits(d, self, enemy)) return d;
            return null;
        }

        private bool DriverFits(AISkillDriver d, CharacterBody self, CharacterBody enemy)
        {
            if (d.maxTimesSelected >= 0 && d.timesSelected >= d.maxTimesSelected && d != skillDriverEvaluation) return false;
            if (d.skillSlot != SkillSlot.None && d.requireSkillReady)
            {
                var skill = self.skillLocator ? self.skillLocator.GetSkill(d.skillSlot) : null;
                if (!skill || !skill.IsReady()) return false;
            }
            if (d.selectionRequiresOnGround && !(self.characterMotor && self.characterMotor.isGrounded)) return false;
            var target = MoveTarget(d, self, enemy);
            if (!target)
                return d.moveTargetType != AISkillDriver.TargetType.CurrentEnemy && d.minDistance <= 0f;
            float dist = (target.corePosition - self.corePosition).magnitude;
            if (dist < d.minDistance || dist > d.maxDistance) return false;
            if (d.selectionRequiresTargetLoS && !HasLoS(self, target)) return false;
            return true;
        }

        private static CharacterBody MoveTarget(AISkillDriver d, CharacterBody self, CharacterBody enemy)
        {
            return d.moveTargetType == AISkillDriver.TargetType.CurrentEnemy ? enemy : null;
        }

        private bool HasLoS(CharacterBody self, CharacterBody target)
        {
            if (fullVision) return true;
            return !Physics.Linecast(self.corePosition, target.corePosition, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        private void Drive(CharacterBody self, InputBankTest bank, CharacterBody enemy, AISkillDriver d, float dt)
        {
            Vector3 move = Vector3.zero;
            var target = d ? MoveTarget(d, self, enemy) : null;
            if (d && target)
            {
                // The body walks straight at the target over flat ground; there is no pathfinding
                // through the game's navigation node graph.
                var to = target.footPosition - self.footPosition;
                to.y = 0f;
                var dir = to.sqrMagnitude > 1e-4f ? to.normalized : Vector3.zero;
                switch (d.movementType)
                {
                    case AISkillDriver.MovementType.ChaseMoveTarget: move = dir; break;
                    case AISkillDriver.MovementType.FleeMoveTarget: move = -dir; break;
                    case AISkillDriver.MovementType.StrafeMovetarget: move = Vector3.Cross(Vector3.up, dir); break;
                }
                move *= d.moveInputScale;
            }
            bank.moveVector = move;

            Vector3 wantAim = bank.aimDirection;
            CharacterBody aimAt = null;
            if (d)
            {
                switch (d.aimType)
                {
                    // AtCurrentLeader leaves aimAt null in this stub, so the aim stays where it
                    // is, whereas the game aims at the leader.
                    case AISkillDriver.AimType.AtMoveTarget: aimAt = target; break;
                    case AISkillDriver.AimType.AtCurrentEnemy: aimAt = enemy; break;
                    case AISkillDriver.AimType.MoveDirection: if (move.sqrMagnitude > 0f) wantAim = move.normalized; break;
                }
            }
            else aimAt = enemy;
            if (aimAt) wantAim = (aimAt.corePosition - bank.aimOrigin).normalized;
            if (wantAim.sqrMagnitude > 0f)
                bank.aimDirection = Vector3.RotateTowards(bank.aimDirection, wantAim, aimVectorMaxSpeed * Mathf.Deg2Rad * dt, 0f);

            bool press = false;
            if (d && d.skillSlot != SkillSlot.None && d.buttonPressType != AISkillDriver.ButtonPressType.Abstain)
            {
                bool allowed = true;
                if (d.activationRequiresTargetLoS && target && !HasLoS(self, target)) allowed = false;
                if (d.activationRequiresAimConfirmation && aimAt && Vector3.Angle(bank.aimDirection, wantAim) > 10f) allowed = false;
                if (allowed)
                {
                    if (d.buttonPressType == AISkillDriver.ButtonPressType.TapContinuous) { tapState = !tapState; press = tapState; }
                    else press = true;
                }
            }
            bank.skill1.PushState(press && d.skillSlot == SkillSlot.Primary);
            bank.skill2.PushState(press && d.skillSlot == SkillSlot.Secondary);
            bank.skill3.PushState(press && d.skillSlot == SkillSlot.Utility);
            bank.skill4.PushState(press && d.skillSlot == SkillSlot.Special);
            // Jump and sprint are always released in this stub; the game's AI can jump while
            // following a path and sprint when a driver asks for it.
            bank.jump.PushState(false);
            bank.sprint.PushState(false);
        }
    }
}

namespace EntityStates.AI.Walker
{
    public class Wander : EntityState { }
}
