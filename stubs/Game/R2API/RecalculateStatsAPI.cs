// Stand-in for R2API's RecalculateStatsAPI: the stat-coefficient event applied by CharacterBody.RecalculateStats.
using System;
using RoR2;

namespace R2API
{
    public static partial class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            /// <summary>
            /// Only these four coefficients exist here; R2API's StatHookEventArgs also has many
            /// other terms, such as health, attack speed and crit.
            /// </summary>
            public float armorAdd, damageMultAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        internal static void Raise(CharacterBody sender, StatHookEventArgs args)
        {
            if (GetStatCoefficients == null) return;
            foreach (StatHookEventHandler h in GetStatCoefficients.GetInvocationList())
            {
                try { h(sender, args); }
                catch (Exception e) { StandIn.Events.Log("error", "GetStatCoefficients handler " + h.Method.Name + ": " + e.Message); }
            }
        }
    }
}
