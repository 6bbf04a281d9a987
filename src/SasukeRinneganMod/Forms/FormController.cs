using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using SasukeRinneganMod.Ogi;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Forms
{
    // Runs a body's form. With the form chosen in the loadout, the key enters it once the gauge holds
    // enough; inside, the gauge drains until a second press or running dry sends the body out. The enter
    // and exit states call ShowNow on every peer (look, skills, camera) and ServerEnter/ServerExit on the
    // server (buff and gauge).
    public class FormController : MonoBehaviour
    {
        private const string bodyMachine = "Body";
        private const float cameraBlend = 0.5f;

        private static readonly Dictionary<string, FormDefinition> definitions = new Dictionary<string, FormDefinition>();

        private CharacterBody body;
        private EntityStateMachine machine;
        private bool shown;     // look and skills are the form's (every peer)
        private bool held;      // the server holds the form: buff on, gauge draining
        private bool dry;       // the server drained the gauge to nothing
        private bool leaving;   // the authority wants out
        private bool scaled;
        private Vector3 baseScale;
        private bool cameraHeld;
        private CameraTargetParams.CameraParamsOverrideHandle cameraHandle;

        // One definition per body name; registered before the component goes on the prefab.
        public static void Register(FormDefinition definition)
        {
            if (definition != null && !string.IsNullOrEmpty(definition.bodyName)) definitions[definition.bodyName] = definition;
        }

        // True while the form's look is on the body.
        public static bool Shown(CharacterBody body)
        {
            FormController controller = Of(body);
            return controller && controller.shown;
        }

        public static FormDefinition DefinitionOf(CharacterBody body)
        {
            return Of(body) ? Find(body) : null;
        }

        // Look, skills and camera, at once; run on every peer by the enter and exit states.
        public static void ShowNow(GameObject bodyObject, bool shown)
        {
            FormController controller = bodyObject ? bodyObject.GetComponent<FormController>() : null;
            if (controller) controller.Show(shown);
        }

        // The buff goes on and the gauge starts draining.
        public static void ServerEnter(CharacterBody body)
        {
            FormController controller = Of(body);
            FormDefinition definition = DefinitionOf(body);
            if (!NetworkServer.active || definition == null || controller.held) return;
            controller.held = true;
            controller.dry = false;
            if (definition.formBuff && !body.HasBuff(definition.formBuff)) body.AddBuff(definition.formBuff);
        }

        // The buff comes off and whatever the gauge still holds goes to onServerLeftover.
        public static void ServerExit(CharacterBody body)
        {
            FormController controller = Of(body);
            FormDefinition definition = DefinitionOf(body);
            if (!NetworkServer.active || definition == null || !controller.held) return;
            controller.held = false;
            controller.dry = false;
            float left = 0f;
            if (definition.gaugeBuff)
            {
                left = OgiGauge.Exact(body, definition.gaugeBuff);
                OgiGauge.Set(body, definition.gaugeBuff, definition.gaugeMax, 0f);
            }
            if (definition.formBuff && body.HasBuff(definition.formBuff)) body.RemoveBuff(definition.formBuff);
            definition.onServerLeftover?.Invoke(body, left);
        }

        // The body's loadout picked the form, so the key is the form's rather than the Ogi's.
        internal static bool Chosen(CharacterBody body)
        {
            FormDefinition definition = DefinitionOf(body);
            return definition != null && FormChoice.Selected(body, definition.choice);
        }

        private static FormController Of(CharacterBody body)
        {
            return body ? body.GetComponent<FormController>() : null;
        }

        private static FormDefinition Find(CharacterBody body)
        {
            return OgiController.ByBodyName(definitions, body);
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void Start()
        {
            // The form's renderers stay hidden until it is entered.
            FormDefinition definition = Find(body);
            if (definition != null) Look(definition, false);
        }

        private void FixedUpdate()
        {
            FormDefinition definition = Find(body);
            if (definition == null) return;
            if (held && NetworkServer.active) Drain(definition);
            if (!body.hasEffectiveAuthority) return;

            bool pressed = body.isPlayerControlled && definition.key != null && definition.key.Value.IsDown()
                && FormChoice.Selected(body, definition.choice);
            if (!machine) machine = EntityStateMachine.FindByCustomName(gameObject, bodyMachine);
            if (!machine) return;

            if (shown)
            {
                // Out on a second press, or once dry (a client only sees the empty buff).
                bool empty = NetworkServer.active ? dry : definition.gaugeBuff && body.GetBuffCount(definition.gaugeBuff) == 0;
                if (pressed || empty) leaving = true;
                // Never in the middle of one of the form's own moves.
                if (!leaving || Busy()) return;
                EntityState exit = definition.exitState();
                if (machine.state == null || machine.state.GetType() != exit.GetType())
                    machine.SetInterruptState(exit, InterruptPriority.Skill);
                return;
            }

            if (pressed && body.healthComponent && body.healthComponent.alive
                && definition.gaugeBuff && body.GetBuffCount(definition.gaugeBuff) >= definition.enterThreshold)
                machine.SetInterruptState(definition.enterState(), InterruptPriority.Skill);
        }

        private void Drain(FormDefinition definition)
        {
            if (dry || !definition.gaugeBuff) return;
            float left = OgiGauge.Exact(body, definition.gaugeBuff) - definition.drainPerSecond * Time.fixedDeltaTime;
            OgiGauge.Set(body, definition.gaugeBuff, definition.gaugeMax, left);
            if (left > 0f) return;
            dry = true;
            definition.onServerRanDry?.Invoke(body);
        }

        // Any of the body's machines running a state of the form.
        private bool Busy()
        {
            foreach (EntityStateMachine each in GetComponents<EntityStateMachine>())
                if (each.state is IFormState) return true;
            return false;
        }

        private void Show(bool on)
        {
            FormDefinition definition = Find(body);
            if (definition == null || shown == on) return;
            shown = on;
            leaving = false;
            Look(definition, on);
            Skills(definition, on);
            Camera(definition, on);
        }

        // Renderers by name, the animator bool and the model scale.
        private void Look(FormDefinition definition, bool on)
        {
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!model) return;
            if (!scaled)
            {
                baseScale = model.localScale;
                scaled = true;
            }
            foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
            {
                string name = renderer.gameObject.name;
                if (Named(definition.formRenderers, name)) renderer.gameObject.SetActive(on);
                else if (Named(definition.normalRenderers, name)) renderer.gameObject.SetActive(!on);
            }
            Animator animator = model.GetComponent<Animator>();
            if (animator && !string.IsNullOrEmpty(definition.animatorParameter)) animator.SetBool(definition.animatorParameter, on);
            model.localScale = on ? baseScale * definition.modelScale : baseScale;
        }

        private void Skills(FormDefinition definition, bool on)
        {
            SkillLocator skills = body.skillLocator;
            if (!skills) return;
            Override(skills.primary, definition.primary, on);
            Override(skills.secondary, definition.secondary, on);
            Override(skills.utility, definition.utility, on);
            Override(skills.special, definition.special, on);
        }

        private void Override(GenericSkill slot, SkillDef skill, bool on)
        {
            if (!slot || !skill) return;
            if (on) slot.SetSkillOverride(this, skill, GenericSkill.SkillOverridePriority.Contextual);
            else slot.UnsetSkillOverride(this, skill, GenericSkill.SkillOverridePriority.Contextual);
        }

        // The body's own camera data with the form's position and pivot.
        private void Camera(FormDefinition definition, bool on)
        {
            CameraTargetParams cameraParams = GetComponent<CameraTargetParams>();
            if (!cameraParams) return;
            if (on && !cameraHeld && cameraParams.cameraParams)
            {
                CharacterCameraParamsData data = cameraParams.cameraParams.data;
                data.idealLocalCameraPos = definition.cameraPosition;
                data.pivotVerticalOffset = definition.cameraPivotOffset;
                cameraHandle = cameraParams.AddParamsOverride(
                    new CameraTargetParams.CameraParamsOverrideRequest { cameraParamsData = data, priority = 0.5f }, cameraBlend);
                cameraHeld = true;
            }
            else if (!on && cameraHeld)
            {
                cameraParams.RemoveParamsOverride(cameraHandle, cameraBlend);
                cameraHeld = false;
            }
        }

        private static bool Named(string[] names, string name)
        {
            return names != null && Array.IndexOf(names, name) >= 0;
        }
    }
}
