using System.Collections.Generic;
using RoR2;
using SasukeRinneganMod.Forms;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using UnityEngine;

namespace SasukeRinneganMod.Ogi
{
    // Watches the Ogi key on the body's authority and puts the cast state on its machine once the gauge
    // holds enough. The gauge itself lives in the buff's stacks (see OgiGauge).
    public class OgiController : MonoBehaviour
    {
        private static readonly Dictionary<string, OgiDefinition> definitions = new Dictionary<string, OgiDefinition>();

        private CharacterBody body;
        private EntityStateMachine machine;

        // One definition per body name; registered before the component goes on the prefab.
        public static void Register(OgiDefinition definition)
        {
            if (definition != null && !string.IsNullOrEmpty(definition.bodyName)) definitions[definition.bodyName] = definition;
        }

        // The definition for this body, by its catalog name; null for bodies without an Ogi.
        internal static OgiDefinition Of(CharacterBody body)
        {
            return ByBodyName(definitions, body);
        }

        // The definition registered under the body's catalog name, or null (also used for the forms).
        internal static T ByBodyName<T>(Dictionary<string, T> registered, CharacterBody body) where T : class
        {
            if (!body || body.bodyIndex == BodyIndex.None) return null;
            string name = BodyCatalog.GetBodyName(body.bodyIndex);
            return name != null && registered.TryGetValue(name, out T definition) ? definition : null;
        }

        // The whole gauge units held, read from the buff so clients see it too.
        public static int Gauge(CharacterBody body)
        {
            OgiDefinition definition = Of(body);
            return definition != null && definition.gaugeBuff ? body.GetBuffCount(definition.gaugeBuff) : 0;
        }

        // 0 at the cast threshold, 1 with the gauge full.
        public static float Power(CharacterBody body, int gauge)
        {
            OgiDefinition definition = Of(body);
            if (definition == null) return 0f;
            return Mathf.InverseLerp(definition.castThreshold, definition.gaugeMax, gauge);
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void FixedUpdate()
        {
            // Only the player's own body reads the key.
            if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled) return;
            OgiDefinition definition = Of(body);
            if (definition == null || definition.key == null || !definition.key.Value.IsDown()) return;
            // With the form chosen in the loadout the same key belongs to the FormController.
            if (FormController.Chosen(body)) return;

            if (!machine) machine = EntityStateMachine.FindByCustomName(gameObject, definition.machineName);
            if (!machine) return;
            // A press while the Ogi runs is passed on to it rather than starting another.
            if (machine.state is IOgiState running)
            {
                running.Again();
                return;
            }
            if (!body.healthComponent || !body.healthComponent.alive || Gauge(body) < definition.castThreshold) return;

            if (machine.SetInterruptState(definition.castState(), definition.priority))
                SasukeKizuna.OgiCast(body);
        }
    }
}
