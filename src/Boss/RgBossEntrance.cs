/*
 * Stages the boss's arrival. On entry the server makes him invincible, his model is hidden and his
 * feet are set on the point RgStrike.Ground finds near his spawn, while a warning circle and a
 * falling rock mark the spot. At entranceFall the rock lands and the server blasts the area. At
 * entranceSwapAt the model reappears with the swap effect and the intro line. The authority moves
 * to the main state at 3.3 seconds, and OnExit undoes the hiding, the buff and the cinematic
 * however the state ends.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    public class RgBossEntrance : RgBossState
    {
        Vector3 landing;
        bool fell;
        bool swapped;

        float Total { get { return 3.3f; } }

        public override void OnEnter()
        {
            base.OnEnter();

            // Ground truth, not the node graph.
            landing = RgStrike.Ground(characterBody.footPosition, 3f, 10f);

            // He faces the nearest living player-controlled body, compared by squared distance to
            // the landing; if none qualifies he keeps his facing.
            CharacterBody aim = null;
            float best = float.PositiveInfinity;
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body.isPlayerControlled || !body.healthComponent || !body.healthComponent.alive)
                {
                    continue;
                }

                float gap = (body.corePosition - landing).sqrMagnitude;
                if (gap < best)
                {
                    best = gap;
                    aim = body;
                }
            }
            if (aim)
            {
                Face(aim.footPosition);
            }

            if (NetworkServer.active)
            {
                characterBody.AddBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility);
            }
            if (modelLocator && modelLocator.modelTransform)
            {
                modelLocator.modelTransform.gameObject.SetActive(false);
            }
            PlaceFeet(landing);

            if (NetworkServer.active)
            {
                // Both telegraphs last entranceFall seconds, the same moment at which FixedUpdate
                // lands the rock.
                RgVfx.Warn(RgVfx.Shape.Circle, landing, Forward, RinneganBossValues.entranceRadius, RinneganBossValues.entranceFall, RgVfx.violet);
                RgVfx.Fly(RgVfx.Look.Rock, landing + Vector3.up * RinneganBossValues.entranceHeight, landing + Vector3.up * 2f, RinneganBossValues.entranceFall, 9f, 0f);
            }
            Util.PlaySound(SasukeSounds.chibakuCast, gameObject);

            // The cinematic is given 0.3 seconds more than the state lasts, and OnExit stops it in
            // any case.
            KizunaBossCinematic.Play(characterBody, KizunaBossCinematic.Kind.RgXerophthalmia, Total + 0.3f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            // Each event has its own flag, so it fires on a single tick even though fixedAge stays
            // past the threshold afterward.
            if (!fell && fixedAge >= RinneganBossValues.entranceFall)
            {
                fell = true;
                Fx(SasukeAssets.chibakuCrushEffect, landing, 8f, false);
                Util.PlaySound(SasukeSounds.susanooHit, gameObject);
                RgStrike.Shake(landing, 3f, 0.5f, 80f);
                if (NetworkServer.active)
                {
                    RgStrike.Blast(characterBody, landing, RinneganBossValues.entranceRadius, RinneganBossValues.entranceDamage, RinneganBossValues.entranceForce, 600f, DamageTypeCombo.GenericSpecial);
                }
            }

            if (!swapped && fixedAge >= RinneganBossValues.entranceSwapAt)
            {
                swapped = true;
                if (modelLocator && modelLocator.modelTransform)
                {
                    modelLocator.modelTransform.gameObject.SetActive(true);
                }
                Swapped(landing, 4f);
                Util.PlaySound(SasukeSounds.swap, gameObject);
                RinneganEye.Flare(gameObject, RinneganBossValues.entranceAfter);
                Play("Awaken", 0.8f, 0.05f, "Land");
                Say(SasukeVoiceLines.Intro);
            }

            if (isAuthority && fixedAge >= Total)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            KizunaBossCinematic.Stop(characterBody);

            // A fight that dies mid-entrance must not leave him hidden.
            if (modelLocator && modelLocator.modelTransform)
            {
                modelLocator.modelTransform.gameObject.SetActive(true);
            }
            // Checking HasBuff first means the removal runs only when the buff is present.
            if (NetworkServer.active && characterBody.HasBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility))
            {
                characterBody.RemoveBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility);
            }
            Release();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Two above Death, so this state ranks higher than the Death priority used by the
            // blink, swap and dash states.
            return InterruptPriority.Death + 2;
        }
    }
}
