using System.Runtime.CompilerServices;
using RoR2;
using SasukeRinneganMod.Forms;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Ogi
{
    // Server-side gauge arithmetic. The whole units sit in the gauge buff's stacks; the fraction below
    // them is kept here per body, so small gains (half a proc coefficient) add up.
    public static class OgiGauge
    {
        private class Rest
        {
            public float value;
        }

        // One gauge per body; the entry goes with the body.
        private static readonly ConditionalWeakTable<CharacterBody, Rest> rests = new ConditionalWeakTable<CharacterBody, Rest>();

        // The player's own gain: his hits, blows and kills. Ogi mastery speeds it up.
        public static void Add(CharacterBody body, float amount)
        {
            Gain(body, amount * OgiMastery.Rate(body));
        }

        // A gain from someone else (a partner's signal): counted as it comes, without his mastery.
        public static void Lend(CharacterBody body, float amount)
        {
            Gain(body, amount);
        }

        // The cast empties the gauge. How full it was is noted for the form's unlock.
        public static void SpendAll(CharacterBody body)
        {
            OgiDefinition definition = OgiController.Of(body);
            if (!NetworkServer.active || definition == null || !definition.gaugeBuff) return;
            FormUnlock.Cast(body, Exact(body, definition.gaugeBuff) >= definition.gaugeMax);
            Set(body, definition.gaugeBuff, definition.gaugeMax, 0f);
        }

        private static void Gain(CharacterBody body, float amount)
        {
            OgiDefinition definition = OgiController.Of(body);
            if (!NetworkServer.active || definition == null || !definition.gaugeBuff || amount <= 0f) return;
            Set(body, definition.gaugeBuff, definition.gaugeMax, Exact(body, definition.gaugeBuff) + amount);
        }

        // The gauge with its fraction.
        internal static float Exact(CharacterBody body, BuffDef gaugeBuff)
        {
            return body.GetBuffCount(gaugeBuff) + rests.GetOrCreateValue(body).value;
        }

        // Clamped to 0..max; whole units go to the stacks, the rest stays here. Server only.
        internal static void Set(CharacterBody body, BuffDef gaugeBuff, float max, float value)
        {
            value = Mathf.Clamp(value, 0f, max);
            int whole = Mathf.FloorToInt(value);
            rests.GetOrCreateValue(body).value = value - whole;
            if (body.GetBuffCount(gaugeBuff) != whole) body.SetBuffCount(gaugeBuff.buffIndex, whole);
        }
    }
}
