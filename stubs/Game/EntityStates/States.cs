// Stand-in for the game's entity states: EntityState, BaseState, BaseSkillState, the generic main/death/spawn states.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public string _typeName;
        public SerializableEntityStateType(Type stateType) { _typeName = stateType?.AssemblyQualifiedName ?? ""; cached = stateType; }
        public SerializableEntityStateType(string typeName) { _typeName = typeName ?? ""; cached = null; }
        [NonSerialized] private Type cached;
        public Type stateType
        {
            get
            {
                if (cached != null) return cached;
                if (string.IsNullOrEmpty(_typeName)) return null;
                var t = Type.GetType(_typeName);
                if (t == null)
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                        if ((t = asm.GetType(_typeName)) != null) break;
                return t != null && typeof(EntityState).IsAssignableFrom(t) ? t : null;
            }
            set { _typeName = value?.AssemblyQualifiedName ?? ""; cached = value; }
        }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge { get; set; }
        public float age { get; set; }

        public static EntityState Instantiate(SerializableEntityStateType type) => type.stateType != null ? (EntityState)Activator.CreateInstance(type.stateType) : null;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        private EntityStateMachine.CommonComponentCache cc => outer ? outer.commonComponents : default;
        public CharacterBody characterBody => cc.characterBody;
        public CharacterMotor characterMotor => cc.characterMotor;
        public CharacterDirection characterDirection => cc.characterDirection;
        public HealthComponent healthComponent => cc.healthComponent;
        public InputBankTest inputBank => cc.inputBank;
        public SkillLocator skillLocator => cc.skillLocator;
        public ModelLocator modelLocator => cc.modelLocator;
        public RigidbodyMotor rigidbodyMotor => cc.rigidbodyMotor;
        public TeamComponent teamComponent => cc.teamComponent;
        public Rigidbody rigidbody => cc.rigidbody;
        /// <summary>
        /// Always true here. In the game it is true only where this object has network authority,
        /// so here authority-only branches always run.
        /// </summary>
        public bool isAuthority => true;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual void ModifyNextState(EntityState nextState) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
        public T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;
        public Component GetComponent(Type type) => outer ? outer.GetComponent(type) : null;
        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.Neutral;
        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public Animator GetModelAnimator() { var t = GetModelTransform(); return t ? t.GetComponent<Animator>() : null; }
        public ChildLocator GetModelChildLocator() { var t = GetModelTransform(); return t ? t.GetComponent<ChildLocator>() : null; }
        public Transform FindModelChild(string childName) { var l = GetModelChildLocator(); return l ? l.FindChild(childName) : null; }
        public AimAnimator GetAimAnimator() { var t = GetModelTransform(); return t ? t.GetComponent<AimAnimator>() : null; }
        public HitBoxGroup FindHitBoxGroup(string groupName)
        {
            var t = GetModelTransform();
            if (!t) return null;
            foreach (var g in t.GetComponents<HitBoxGroup>()) if (g.groupName == groupName) return g;
            return null;
        }
        public Ray GetAimRay()
        {
            if (inputBank) return new Ray(inputBank.aimOrigin, inputBank.aimDirection);
            return transform ? new Ray(transform.position, transform.forward) : new Ray(Vector3.zero, Vector3.forward);
        }

        /// <summary>
        /// Here the rate parameter is set to 1 and duration is ignored. The game sets the rate so
        /// that the clip lasts the given duration.
        /// </summary>
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            var a = GetModelAnimator();
            int layer = a ? a.GetLayerIndex(layerName) : -1;
            if (layer < 0) return;
            a.SetFloat(playbackRateParam, 1f);
            if (transition > 0f) a.CrossFadeInFixedTime(animationStateName, transition, layer);
            else a.Play(animationStateName, layer, 0f);
        }
        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            var a = GetModelAnimator();
            if (!a) return;
            int layer = a.GetLayerIndex(layerName);
            if (layer >= 0) a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
        }
        /// <summary>
        /// As above, the rate is fixed at 1 rather than fitted to duration.
        /// </summary>
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            var a = GetModelAnimator();
            if (!a) return;
            a.SetFloat(playbackRateParam, 1f);
            int layer = a.GetLayerIndex(layerName);
            if (layer >= 0) a.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
        }

        public void StartAimMode(float duration = 2f, bool snap = false)
        {
            var aimRay = GetAimRay();
            if (characterDirection && aimRay.direction != Vector3.zero)
            {
                var flat = new Vector3(aimRay.direction.x, 0f, aimRay.direction.z);
                if (snap && flat.sqrMagnitude > 0f) characterDirection.forward = flat;
                characterDirection.moveVector = flat;
            }
            if (characterBody) characterBody.SetAimTimer(duration);
        }
        /// <summary>
        /// Does nothing here; the game applies camera recoil.
        /// </summary>
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat = 1f, critStat, moveSpeedStat;
        public bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            base.OnEnter();
            var b = characterBody;
            if (b) { damageStat = b.damage; attackSpeedStat = b.attackSpeed; critStat = b.crit; moveSpeedStat = b.moveSpeed; }
        }
        /// <summary>
        /// A plain random roll against crit chance; the game's roll also counts the master's luck.
        /// </summary>
        public bool RollCrit() => characterBody && UnityEngine.Random.Range(0f, 100f) < critStat;
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot { get; set; }
        public bool IsKeyDownAuthority()
        {
            if (!activatorSkillSlot || !skillLocator || !inputBank) return false;
            switch (skillLocator.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return inputBank.skill1.down;
                case SkillSlot.Secondary: return inputBank.skill2.down;
                case SkillSlot.Utility: return inputBank.skill3.down;
                case SkillSlot.Special: return inputBank.skill4.down;
                default: return false;
            }
        }
    }

    public class Uninitialized : EntityState { }
    public class Idle : EntityState { }

    public class GenericCharacterMain : BaseState
    {
        public Vector3 moveVector;
        public Vector3 aimDirection;
        public bool jumpInputReceived, sprintInputReceived;
        public Animator modelAnimator;
        public bool hasInputBank => inputBank;
        public bool hasCharacterMotor => characterMotor;
        public bool hasCharacterDirection => characterDirection;
        public bool hasSkillLocator => skillLocator;
        public Vector3 estimatedVelocity;
        private Vector3 previousPosition;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
            previousPosition = transform ? transform.position : Vector3.zero;
        }

        public override void Update()
        {
            base.Update();
            GatherInputs();
            HandleMovements();
            PerformInputs();
            UpdateAnimationParameters();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (transform)
            {
                var p = transform.position;
                estimatedVelocity = (p - previousPosition) / Mathf.Max(Time.fixedDeltaTime, 1e-5f);
                previousPosition = p;
            }
        }

        public virtual void GatherInputs()
        {
            if (!hasInputBank) { moveVector = Vector3.zero; jumpInputReceived = false; sprintInputReceived = false; return; }
            moveVector = inputBank.moveVector;
            aimDirection = inputBank.aimDirection;
            jumpInputReceived |= inputBank.jump.justPressed;
            sprintInputReceived = inputBank.sprint.down;
        }

        public virtual void HandleMovements()
        {
            bool sprintOk = moveVector.sqrMagnitude > 0f && (!characterBody || (characterBody.bodyFlags & CharacterBody.BodyFlags.SprintAnyDirection) != 0
                || Vector3.Dot(new Vector3(aimDirection.x, 0f, aimDirection.z).normalized, moveVector.normalized) > 0.5f);
            if (characterBody) characterBody.isSprinting = sprintInputReceived && sprintOk;
            sprintInputReceived = false;
            if (hasCharacterMotor) characterMotor.moveDirection = moveVector;
            if (hasCharacterDirection)
            {
                var flatAim = new Vector3(aimDirection.x, 0f, aimDirection.z);
                characterDirection.moveVector = characterBody && characterBody.shouldAim && flatAim.sqrMagnitude > 0f ? flatAim : moveVector;
            }
            ProcessJump();
        }

        /// <summary>
        /// Only sets vertical speed to jumpPower; the game's jump also adds a horizontal boost
        /// while sprinting.
        /// </summary>
        public virtual void ProcessJump()
        {
            if (!hasCharacterMotor) { jumpInputReceived = false; return; }
            if (jumpInputReceived && characterBody && characterMotor.jumpCount < characterBody.maxJumpCount)
            {
                float speed = characterBody.jumpPower;
                var v = characterMotor.velocity;
                v.y = speed;
                characterMotor.velocity = v;
                if (characterMotor.Motor) characterMotor.Motor.ForceUnground(0.1f);
                characterMotor.jumpCount++;
                StandIn.Events.Log("jump", gameObject.name);
            }
            jumpInputReceived = false;
        }

        public virtual void PerformInputs()
        {
            if (!hasInputBank || !hasSkillLocator) return;
            HandleSkill(skillLocator.primary, ref inputBank.skill1);
            HandleSkill(skillLocator.secondary, ref inputBank.skill2);
            HandleSkill(skillLocator.utility, ref inputBank.skill3);
            HandleSkill(skillLocator.special, ref inputBank.skill4);
        }

        private static void HandleSkill(GenericSkill skill, ref InputBankTest.ButtonState button)
        {
            if (!skill || !button.down) return;
            if (skill.mustKeyPress && button.hasPressBeenClaimed) return;
            if (skill.ExecuteIfReady()) button.hasPressBeenClaimed = true;
        }

        public virtual void UpdateAnimationParameters()
        {
            if (!modelAnimator) return;
            var move = hasInputBank ? inputBank.moveVector : Vector3.zero;
            modelAnimator.SetBool(AnimationParameters.isMoving, move.sqrMagnitude > 0.0001f);
            modelAnimator.SetBool(AnimationParameters.isSprinting, characterBody && characterBody.isSprinting);
            modelAnimator.SetBool(AnimationParameters.isGrounded, isGrounded);
            modelAnimator.SetFloat(AnimationParameters.upSpeed, hasCharacterMotor ? characterMotor.velocity.y : 0f);
        }
    }

    public class GenericCharacterDeath : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= 2f && NetworkServer.active) Destroy(gameObject);
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;
        public void ExtendStun(float extraSeconds) => stunDuration += extraSeconds;
        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (characterDirection) characterDirection.moveVector = characterDirection.forward;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    public class SpawnTeleporterState : BaseState
    {
        public static float duration = 1f;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public static class AnimationParameters
    {
        public static readonly int isMoving = Animator.StringToHash("isMoving");
        public static readonly int isSprinting = Animator.StringToHash("isSprinting");
        public static readonly int isGrounded = Animator.StringToHash("isGrounded");
        public static readonly int upSpeed = Animator.StringToHash("upSpeed");
    }
}

namespace EntityStates.Commando
{
    public class DeathState : GenericCharacterDeath { }
}
