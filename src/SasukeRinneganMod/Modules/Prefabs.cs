/*
 * Builds and rewires a character's prefabs: an AI master tied to a body prefab, hit box groups on
 * the model, and the entity state machines on the body. ClearEntityStateMachines removes the
 * body's machines and empties the machine arrays held by NetworkStateMachine,
 * CharacterDeathBehavior and SetStateOnHurt. AddMainEntityStateMachine and AddEntityStateMachine
 * then add new machines through NewMachine, and Append registers each one in those same arrays.
 * Clearing goes first; otherwise the old machines stay on the prefab and in its arrays beside the
 * new ones. NewPrefab is how both networked and plain objects become prefabs through PrefabAPI.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Modules
{
    // The body prefab's state machines and hit box groups, and the AI master for a body.
    public static class Prefabs
    {
        // A master with nothing on it but what drives the body: the caller adds the skill drivers.
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            // Networked, so the blank gets a NetworkIdentity before it is cloned into the prefab.
            GameObject master = NewPrefab(masterName, true);

            CharacterMaster characterMaster = master.AddComponent<CharacterMaster>();
            characterMaster.bodyPrefab = bodyPrefab;
            master.AddComponent<Inventory>();

            // the brain runs on its own machine
            EntityStateMachine machine = master.AddComponent<EntityStateMachine>();
            // Main and initial state are both Wander, so the brain starts out wandering and goes
            // back to it whenever a state returns to main.
            machine.customName = "AI";
            machine.initialStateType = new SerializableEntityStateType(typeof(EntityStates.AI.Walker.Wander));
            machine.mainStateType = new SerializableEntityStateType(typeof(EntityStates.AI.Walker.Wander));

            BaseAI ai = master.AddComponent<BaseAI>();
            ai.scanState = new SerializableEntityStateType(typeof(EntityStates.AI.Walker.Wander));
            ai.fullVision = false;
            // Without full vision the AI has to find targets itself, and it never turns on allies
            // that hit it.
            ai.neverRetaliateFriendlies = true;

            // The registered object is the one returned, so skill drivers the caller adds
            // afterwards end up on the registered master.
            Content.AddMasterPrefab(master);
            return master;
        }

        // A new prefab (never a scene object): built on a blank, then the blank goes.
        internal static GameObject NewPrefab(string name, bool network)
        {
            // The blank is a scene object only for as long as the clone takes.
            GameObject blank = new GameObject(name);
            if (network) blank.AddComponent<NetworkIdentity>();
            GameObject prefab = PrefabAPI.InstantiateClone(blank, name, network);
            // Destroy is deferred to the end of the frame, but the prefab is a separate clone and
            // is unaffected.
            UnityEngine.Object.Destroy(blank);
            return prefab;
        }

        // The boxes become hit boxes of one named group on the model, as the attacks look them up.
        public static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params Transform[] hitBoxTransforms)
        {
            List<HitBox> hitBoxes = new List<HitBox>();
            foreach (Transform box in hitBoxTransforms)
            {
                // Null or destroyed transforms are skipped, so the group just holds fewer boxes.
                if (!box) continue;
                HitBox hitBox = box.GetComponent<HitBox>();
                // A HitBox already on the transform is reused rather than doubled.
                if (!hitBox) hitBox = box.gameObject.AddComponent<HitBox>();
                hitBoxes.Add(hitBox);
            }

            // Each call adds a new HitBoxGroup component to the model.
            HitBoxGroup group = modelPrefab.AddComponent<HitBoxGroup>();
            group.groupName = hitBoxGroupName;
            group.hitBoxes = hitBoxes.ToArray();
        }

        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                // DestroyImmediate removes the machines at once, so machines added right after
                // never share the prefab with them.
                UnityEngine.Object.DestroyImmediate(machine);
            }

            NetworkStateMachine network = bodyPrefab.GetComponent<NetworkStateMachine>();
            // The arrays are emptied because they would still point at the destroyed machines.
            if (network) network.stateMachines = new EntityStateMachine[0];

            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death) death.idleStateMachine = new EntityStateMachine[0];

            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt) hurt.idleStateMachine = new EntityStateMachine[0];
        }

        // The body's own machine: it dies and gets stunned, the others go idle meanwhile.
        public static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            // NewMachine has already registered it for networking; here it also becomes the
            // machine the death and stun states go on.
            EntityStateMachine machine = NewMachine(bodyPrefab, machineName, mainStateType, initialStateType);

            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death) death.deathStateMachine = machine;

            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt) hurt.targetStateMachine = machine;
        }

        // An idle machine for skills to run on.
        public static void AddEntityStateMachine(GameObject bodyPrefab, string machineName)
        {
            EntityStateMachine machine = NewMachine(bodyPrefab, machineName, typeof(Idle), typeof(Idle));

            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Appending keeps the machines added earlier in the idle lists.
            if (death) death.idleStateMachine = Append(death.idleStateMachine, machine);

            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt) hurt.idleStateMachine = Append(hurt.idleStateMachine, machine);
        }

        private static EntityStateMachine NewMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);

            NetworkStateMachine network = bodyPrefab.GetComponent<NetworkStateMachine>();
            // Each new machine joins the networked list so its states are synced.
            if (network) network.stateMachines = Append(network.stateMachines, machine);
            return machine;
        }

        private static EntityStateMachine[] Append(EntityStateMachine[] machines, EntityStateMachine machine)
        {
            // A null array counts as empty; e.g. an array of two machines comes back as a new
            // array of three, with this machine last.
            List<EntityStateMachine> list = new List<EntityStateMachine>(machines ?? new EntityStateMachine[0]);
            list.Add(machine);
            return list.ToArray();
        }
    }
}
