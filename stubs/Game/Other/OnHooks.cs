// Stand-in for the generated On.RoR2 hooks: HealthComponent.TakeDamageProcess handlers chained so each wraps the next (last added outermost).
using System.Collections.Generic;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        static readonly List<hook_TakeDamageProcess> hooks = new List<hook_TakeDamageProcess>();
        public static event hook_TakeDamageProcess TakeDamageProcess { add { hooks.Add(value); } remove { hooks.Remove(value); } }

        // The innermost call is the real damage process.
        internal static void Invoke(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamageProcess inner)
        {
            orig_TakeDamageProcess call = inner;
            foreach (var hook in hooks.ToArray()) { var h = hook; var next = call; call = (s, d) => h(next, s, d); }
            call(self, damageInfo);
        }
    }
}
