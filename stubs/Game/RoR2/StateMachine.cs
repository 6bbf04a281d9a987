// Stand-in for the game's entity state machines: state lifecycle, interrupts, lookup by name.
using System;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public struct CommonComponentCache
        {
            public Transform transform;
            public CharacterBody characterBody;
            public CharacterMotor characterMotor;
            public CharacterDirection characterDirection;
            public Rigidbody rigidbody;
            public RigidbodyMotor rigidbodyMotor;
            public InputBankTest inputBank;
            public ModelLocator modelLocator;
            public SkillLocator skillLocator;
            public TeamComponent teamComponent;
            public HealthComponent healthComponent;

            public CommonComponentCache(GameObject go)
            {
                transform = go.transform;
                characterBody = go.GetComponent<CharacterBody>();
                characterMotor = go.GetComponent<CharacterMotor>();
                characterDirection = go.GetComponent<CharacterDirection>();
                rigidbody = go.GetComponent<Rigidbody>();
                rigidbodyMotor = go.GetComponent<RigidbodyMotor>();
                inputBank = go.GetComponent<InputBankTest>();
                modelLocator = go.GetComponent<ModelLocator>();
                skillLocator = go.GetComponent<SkillLocator>();
                teamComponent = go.GetComponent<TeamComponent>();
                healthComponent = go.GetComponent<HealthComponent>();
            }
        }

        public string customName = "";
        public SerializableEntityStateType initialStateType = new SerializableEntityStateType(typeof(Idle));
        public SerializableEntityStateType mainStateType = new SerializableEntityStateType(typeof(Idle));
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }
        private CommonComponentCache? cache;
        public CommonComponentCache commonComponents
        {
            get { if (cache == null) cache = new CommonComponentCache(gameObject); return cache.Value; }
        }

        private void Awake()
        {
            cache = null;
            state = null;
            nextState = null;
            SetStateCore(new Uninitialized(), false);
        }

        private void Start()
        {
            cache = new CommonComponentCache(gameObject);
            if (nextState != null) SetState(nextState);
            else if (state is Uninitialized || state == null) SetState(EntityState.Instantiate(initialStateType) ?? new Idle());
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update()
        {
            state?.Update();
        }

        private void OnDestroy()
        {
            if (state != null) { var s = state; state = null; s.OnExit(); }
        }

        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(EntityState.Instantiate(mainStateType) ?? new Idle());

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            var s = nextState ?? state;
            return s == null || s.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool IsInMainState() => state != null && state.GetType() == mainStateType.stateType;
        public bool HasPendingState() => nextState != null;

        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            SetStateCore(newState, true);
        }

        private void SetStateCore(EntityState newState, bool log)
        {
            nextState = null;
            newState.outer = this;
            var old = state;
            if (old != null)
            {
                old.ModifyNextState(newState);
                old.OnExit();
            }
            state = newState;
            if (log && !(old is Uninitialized && newState is Idle))
                StandIn.Events.Log("state", $"{name}/{customName}: {(old == null ? "-" : old.GetType().Name)} -> {newState.GetType().Name}");
            newState.OnEnter();
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (var m in gameObject.GetComponents<EntityStateMachine>())
                if (string.Equals(m.customName, customName, StringComparison.Ordinal)) return m;
            return null;
        }
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        /// <summary>
        /// This only holds the array, and no state changes are sent over the network as the game's
        /// component does.
        /// </summary>
        public EntityStateMachine[] stateMachines = Array.Empty<EntityStateMachine>();
    }
}
