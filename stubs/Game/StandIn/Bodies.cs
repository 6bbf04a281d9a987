// Stand-in host helper: builds plain template bodies (vanilla stand-ins such as punching bags) the way the game's prefabs are laid out.
using EntityStates;
using KinematicCharacterController;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace StandIn
{
    public static class Bodies
    {
        // A template body: capsule centred on the transform (feet 0.91 below), model under ModelBase with one bullseye hurt box,
        // a "Body" state machine running GenericCharacterMain, death behaviour and stun handling.
        public static GameObject CreateBodyPrefab(string name, float maxHealth)
        {
            bool was = World.loading;
            World.loading = true;
            try
            {
                var go = new GameObject(name);
                go.AddComponent<NetworkIdentity>();
                var body = go.AddComponent<CharacterBody>();
                body.baseNameToken = name;
                body.baseMaxHealth = maxHealth;
                body.levelMaxHealth = maxHealth * 0.3f;
                go.AddComponent<TeamComponent>();
                go.AddComponent<HealthComponent>();
                go.AddComponent<InputBankTest>();
                go.AddComponent<SkillLocator>();
                var capsule = go.AddComponent<CapsuleCollider>();
                capsule.radius = 0.5f;
                capsule.height = 1.82f;
                var kinematic = go.AddComponent<KinematicCharacterMotor>();
                kinematic.Capsule = capsule;
                go.AddComponent<CharacterMotor>();

                var modelBase = new GameObject("ModelBase").transform;
                modelBase.SetParent(go.transform, false);
                modelBase.localPosition = new Vector3(0f, -0.91f, 0f);
                var model = new GameObject("mdl" + name).transform;
                model.SetParent(modelBase, false);
                var locator = go.AddComponent<ModelLocator>();
                locator.modelTransform = model;
                locator.modelBaseTransform = modelBase;
                go.AddComponent<CharacterDirection>().targetTransform = modelBase;

                var hurt = new GameObject("MainHurtbox");
                hurt.layer = Layers.EntityPrecise;
                hurt.transform.SetParent(model, false);
                var collider = hurt.AddComponent<CapsuleCollider>();
                collider.radius = 0.5f;
                collider.height = 1.82f;
                collider.center = new Vector3(0f, 0.91f, 0f);
                var box = hurt.AddComponent<HurtBox>();
                box.isBullseye = true;
                box.healthComponent = go.GetComponent<HealthComponent>();
                var group = model.gameObject.AddComponent<HurtBoxGroup>();
                group.hurtBoxes = new[] { box };
                group.mainHurtBox = box;
                box.hurtBoxGroup = group;
                box.indexInGroup = 0;

                var machine = go.AddComponent<EntityStateMachine>();
                machine.customName = "Body";
                machine.initialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
                machine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
                var death = go.AddComponent<CharacterDeathBehavior>();
                death.deathStateMachine = machine;
                go.AddComponent<SetStateOnHurt>().targetStateMachine = machine;
                return go;
            }
            finally { World.loading = was; }
        }
    }
}
