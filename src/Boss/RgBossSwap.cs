/*
 * Warns under the target, then jumps the boss beside it and cuts. On entry the target's spot is
 * marked and, on the server, a 7-unit circle follows the target for swapWarning seconds. At that
 * time he swaps through Short to the grounded spot and faces the target. At 1.05 seconds, and only
 * after the swap, the server hits a 9-unit sector ahead with 80 as its half-angle. The authority
 * hands off to RgBossRest at 1.8 seconds.
 */
using EntityStates;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Boss
{
    // The player's Flicker escape, upgraded: the swap destination becomes an
    // attack origin on the target and Kusanagi comes out on the landing.
    public class RgBossSwap : RgBossState
    {
        bool swapped;
        bool cut;
        Vector3 at;

        public override void OnEnter()
        {
            base.OnEnter();
            RinneganEye.Flare(gameObject, 1.3f);
            Util.PlaySound(SasukeSounds.swap, gameObject);
            PlayCrossfade("Gesture, Override", "ChibakuCast", "ThrowBomb.playbackRate", 1f, 0.08f);

            CharacterBody aim = TargetBody;
            if (aim)
            {
                Swapped(aim.footPosition, 2f);
                if (NetworkServer.active)
                {
                    RgVfx.Warn(RgVfx.Shape.Circle, aim.footPosition, Vector3.forward, 7f, RinneganBossValues.swapWarning, RgVfx.violet, 0f, aim.gameObject, 0.2f);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            CharacterBody aim = TargetBody;

            if (!swapped && fixedAge >= RinneganBossValues.swapWarning)
            {
                swapped = true;
                Swapped(characterBody.footPosition, 3f);

                // Without a target he stays where he is, still showing the swap effects and the
                // cut.
                at = aim ? Short(characterBody.footPosition, RgStrike.Ground(aim.footPosition, 2f, 40f)) : characterBody.footPosition;
                PlaceFeet(at);
                Swapped(at, 3f);
                if (aim)
                {
                    Face(aim.footPosition);
                }
                Play("Kusanagi3", 0.6f, 0.03f);
                Util.PlaySound(SasukeSounds.kusanagiSwing, gameObject);
            }

            if (swapped && !cut && fixedAge >= 1.05f)
            {
                cut = true;
                if (NetworkServer.active)
                {
                    // As in the combo, the apex sits 1.5 units behind the core so foes pressed
                    // against him still count; forward is copied so the knockback lambda uses the
                    // facing at the moment of the cut, and the seen set is null because nothing
                    // here reads the struck list.
                    Vector3 apex = characterBody.corePosition - Forward * 1.5f;
                    Vector3 forward = Forward;
                    RgStrike.Hit(characterBody,
                        body => RgStrike.InSector(apex, forward, 9f, 80f, body, 6f),
                        RinneganBossValues.swapDamage, body => forward * 1600f + Vector3.up * 500f,
                        RoR2.DamageTypeCombo.GenericUtility, 1f, null, SasukeAssets.hitSparkEffect);
                }
            }

            if (isAuthority && fixedAge >= 1.8f)
            {
                outer.SetNextState(new RgBossRest { duration = 1.5f });
            }
        }

        public override void OnExit()
        {
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
