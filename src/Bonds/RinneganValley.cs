namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    using SasukeRinneganMod.Modules;
    using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
    using KizunaMod;
    using RoR2;
    using UnityEngine;

    // Sasuke's actor for a Valley run: his own model, a Chidori in his hand,
    // and lightning gathering around him while he holds.
    public class RinneganValley : KizunaValleyActor
    {
        private const float arcInterval = 0.05f;

        private float nextArc;

        internal static void Register()
        {
            KizunaValley.Register("SixPaths", false, () => new RinneganValley());
        }

        public RinneganValley()
        {
            handChild = "ChidoriPoint";
            jutsuPrefab = SasukeAssets.blackChidoriPrefab;
            jutsuScale = 0.8f;
            jutsuGrowth = 1f;
            glow = new Color(0.55f, 0.45f, 0.9f);
        }

        protected override GameObject MakeModel()
        {
            return ModelOf(BodyCatalog.FindBodyPrefab("SasukeRinneganBody"), "ModelTilt");
        }

        protected override void Formed()
        {
            Sound(SasukeSounds.bladeCrackle);
        }

        protected override void Met()
        {
            Sound(SasukeSounds.chidoriDash);
            // Reset so the first arc fires on the next hold rather than waiting out an old
            // interval.
            nextArc = 0f;
        }

        // While holding, a bolt runs from his hand to his core and one arc
        // reaches out from it, longer as the share grows. Paced by a fixed
        // interval so the bolts read as one line rather than noise.
        protected override void Holding(float share)
        {
            // Time.time rather than a frame count, so bolt density does not follow frame rate.
            if (Time.time < nextArc) return;
            nextArc = Time.time + arcInterval;
            float size = stage.CharacterScale;
            Vector3 core = stage.Core;

            LightningBolt.Create(Hand(), core, 0.04f * size, 0.08f, true, true);
            // Example: share 0.5 at size 1 reaches 0.85 units, from 0.5 at zero share up to 1.2 at
            // full.
            float reach = Mathf.Lerp(0.5f, 1.2f, share) * size;
            LightningBolt.Create(core, core + Random.onUnitSphere * reach,
                                 (0.03f + arcInterval * share) * size, 0.1f, false, true);
        }

        // The hit is his Chidori bursting at the body it lands on.
        protected override void Burst()
        {
            float size = stage.CharacterScale;
            Vector3 core = stage.Core;
            Effect(SasukeAssets.blackChidoriBurstEffect, core, 1.5f * size);
            for (int i = 0; i < 6; i++)
                LightningBolt.Create(core,
                                     core + Random.onUnitSphere * Random.Range(1.5f, 3f) * size,
                                     0.12f * size, 0.3f, false, true);
        }

        // A smaller burst at the given point.
        protected override void Puff(Vector3 at, float size)
        {
            Effect(SasukeAssets.blackChidoriBurstEffect, at, 0.7f * size);
        }
    }
}
