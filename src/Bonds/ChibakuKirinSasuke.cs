using R2API;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    // Sasuke's part of the combo: he steps into place beside the target and casts Chibaku Tensei
    // at a core above it, holds while the field is up, then breaks the core with a stunning blast
    // and finishes with a downward strike.
    public class ChibakuKirinSasuke : RinneganKizunaPart
    {
        Vector3 core;
        bool held;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            // Stands on the opposite side and distance from the combo's frame, facing forward.
            StepTo(Frame(-combo["standSide"], -combo["standDistance"]), forward);

            // The core sits above the target, but never up inside a ceiling.
            core = target + Vector3.up * combo["coreHeight"];
            // The ray starts half a unit up so it does not hit the floor under the target.
            if (Physics.Raycast(target + Vector3.up * 0.5f, Vector3.up, out var hit, combo["coreHeight"] + 3f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                core = target + Vector3.up * Mathf.Max(2f, hit.distance - 3f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            // Passed gates each phase, so cast, strike and burst run in that order as their times
            // go by.
            if (Passed("cast")) Cast();
            if (Passed("strike")) Break();
            if (Passed("burst")) Last();
        }

        // The field is spawned on the server only; the visual runs everywhere.
        void Cast()
        {
            // Set before anything is spawned so Release knows there is something to drop.
            held = true;
            var hold = combo["strike"] - combo["cast"];

            if (NetworkServer.active)
                ChibakuField.Begin(characterBody, core, combo["fieldRadius"], hold + 0.5f);

            ChibakuVisual.Begin(gameObject, core, combo["fieldRadius"], hold);
            PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1.4f, 0.08f);
            RinneganEye.Flare(gameObject, 1.4f);
            Spawn(SasukeAssets.chibakuPullEffect, core, 15f);
            Util.PlaySound(SasukeSounds.chibakuCast, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.ChibakuTensei, 1f, true);
        }

        // Breaking the core: the cast is released and the authority fires a stunning blast at the core.
        void Break()
        {
            Release();
            Spawn(SasukeAssets.chibakuCrushEffect, core, 11f);
            Util.PlaySound(SasukeSounds.arrowBurst, gameObject);
            Shake(core, 4f, 0.45f, combo.radius * 5f);
            // Effects run on every client; only the authority fires the blast, so its damage is
            // applied once.
            if (!isAuthority) return;

            var blast = FinalBlast(DamageTypeCombo.GenericSpecial | DamageType.Stun1s);
            blast.position = core;
            blast.radius = 11f;
            blast.baseDamage = damageStat * combo["crushDamage"];
            blast.baseForce = 600f;
            blast.bonusForce = Vector3.down * 2500f;
            blast.Fire();
        }

        // Drops what the cast holds: the visual, and on the server the field.
        void Release()
        {
            // Guarded by `held`, so calling it both at the strike and on exit drops the field only
            // once.
            if (!held) return;
            held = false;
            var visual = ChibakuVisual.Of(gameObject);
            if (visual) visual.Clear();
            if (NetworkServer.active)
                ChibakuField.End(characterBody);
        }

        // The final strike, driven downward, with effects at the target.
        void Last()
        {
            FinalStrike(Vector3.down * 800f, false);
            Spawn(SasukeAssets.chibakuCrushEffect, target + Vector3.up * 1.5f, combo.radius * 0.6f);
            Spawn(SasukeAssets.susanooImpactEffect, target, combo.radius * 0.5f);
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            Shake(target, 5f, 0.6f, combo.radius * 4f);
        }

        public override void OnExit()
        {
            // Releasing on exit ends the field even if the state is left before the strike.
            Release();
            base.OnExit();
        }
    }
}
