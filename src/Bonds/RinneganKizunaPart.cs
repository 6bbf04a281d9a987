/*
 * A base state for the Rinnegan bond moves that adds facing, teleport, effect and damage helpers
 * to KizunaPart for its subclasses' phases. A facing is taken from forward on entry and re-applied
 * every FixedUpdate, and StepTo is the helper that changes it. The damage helpers fire only on the
 * authority, and the effect helpers spawn locally without sending over the network. OnExit clears
 * the Chidori and both animation layers before handing back to KizunaPart.
 */
namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    using SasukeRinneganMod.Modules;
    using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
    using KizunaMod;
    using R2API;
    using RoR2;
    using UnityEngine;

    // Shared by the jutsu-and-strike bonds: stepping, effects and strikes.
    public abstract class RinneganKizunaPart : KizunaPart
    {
        /// <summary>
        /// Rim and fill colours of the afterimage StepTo and StepInto leave at the old spot.
        /// </summary>
        protected static readonly Color rim = new Color(0.7f, 0.45f, 1f);
        protected static readonly Color fill = new Color(0.08f, 0.03f, 0.16f, 0.4f);

        /// <summary>
        /// Held direction; FixedUpdate applies it each tick, so he keeps it until StepTo sets a new
        /// one.
        /// </summary>
        protected Vector3 facing;

        public override void OnEnter()
        {
            base.OnEnter();
            facing = forward;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Face(facing);
        }

        public static bool Going(CharacterBody body)
        {
            // Looks up the body's state machine named Body; a missing body yields null and so
            // false.
            EntityStateMachine machine = body
                ? EntityStateMachine.FindByCustomName(body.gameObject, "Body") : null;
            // True for any subclass state, not only one particular move.
            return machine && machine.state is RinneganKizunaPart;
        }

        protected static void Fold(Vector3 at, float scale = 1f)
        {
            // Skipped when the asset did not load; the false argument keeps the effect from being
            // sent over the network, so each instance spawns its own.
            if (SasukeAssets.swapEffect)
                EffectManager.SpawnEffect(SasukeAssets.swapEffect,
                                          new EffectData { origin = at, scale = scale }, false);
        }

        protected Vector3 StepTo(Vector3 feet, Vector3 face)
        {
            Vector3 was = characterBody.footPosition;
            Afterimage.SpawnAt(gameObject, was, rim, fill, 0.35f);
            Fold(was + Vector3.up);
            // Appear does the move; its returned point, not the requested feet, gets the arrival
            // effect and is returned.
            Vector3 at = Appear(feet);
            // The new facing is face levelled with forward as the fallback, then held by
            // FixedUpdate.
            facing = Kizuna.Level(face, forward);
            Face(facing);
            Fold(at + Vector3.up);
            Util.PlaySound(SasukeSounds.swap, gameObject);
            return at;
        }

        protected void StepInto(Vector3 feet)
        {
            Vector3 was = characterBody.footPosition;
            Afterimage.SpawnAt(gameObject, was, rim, fill, 0.35f);
            Fold(was + Vector3.up);
            // Only the authority teleports; the effects and sound play on every instance running
            // the state. Unlike StepTo, this leaves facing unchanged.
            if (isAuthority)
            {
                TeleportHelper.TeleportBody(characterBody, feet);
                if (characterMotor)
                {
                    characterMotor.velocity = Vector3.zero;
                    // Velocity is zeroed and the motor unground for 0.1 s, so he arrives still and
                    // not held to the ground.
                    characterMotor.Motor.ForceUnground(0.1f);
                }
            }
            Fold(feet + Vector3.up);
            Util.PlaySound(SasukeSounds.swap, gameObject);
        }

        protected void LightChidori(bool enton = false)
        {
            // Get supplies the hand component; enton selects its prefab, otherwise the black
            // Chidori, lit on the ChidoriPoint child.
            SasukeCast.Get(gameObject)
                .Light(GetModelChildLocator(),
                       enton ? SasukeAssets.entonChidoriPrefab : SasukeAssets.blackChidoriPrefab,
                       "ChidoriPoint");
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
        }

        protected void ClearChidori()
        {
            // GetComponent rather than Get, so clearing never adds the component to a body that
            // has none.
            SasukeCast hand = GetComponent<SasukeCast>();
            if (hand) hand.Clear();
        }

        // A blast at a point, optionally stunning and marked with Amaterasu.
        protected void Strike(Vector3 at, float radius, float coefficient, float force = 0f,
                              float proc = 1f, bool stun = false, bool amaterasu = false)
        {
            // Authority only; the blast starts from FinalBlast's settings, then takes the given
            // point, radius, damage as a multiple of damageStat, force and proc.
            if (!isAuthority) return;
            DamageTypeCombo type = DamageTypeCombo.GenericSpecial;
            if (stun) type.damageType |= DamageType.Stun1s;
            BlastAttack blast = FinalBlast(type);
            blast.position = at;
            blast.radius = radius;
            blast.baseDamage = damageStat * coefficient;
            blast.baseForce = force;
            blast.procCoefficient = proc;
            if (amaterasu) SasukeDamage.MarkAmaterasu(blast);
            blast.Fire();
        }

        // The closing strike: stunning, pushing, and marked for a long stun.
        protected void FinalStrike(Vector3 push, bool amaterasu = false)
        {
            if (!isAuthority) return;
            DamageTypeCombo type = DamageTypeCombo.GenericSpecial;
            type.damageType |= DamageType.Stun1s;
            BlastAttack blast = FinalBlast(type);
            // Position and radius stay as FinalBlast set them; this adds a fixed 1200 base force,
            // the given push and the long-stun mark.
            blast.baseForce = 1200f;
            blast.bonusForce = push;
            KizunaMarks.Mark(blast, KizunaMarks.longStun);
            if (amaterasu) SasukeDamage.MarkAmaterasu(blast);
            blast.Fire();
        }

        protected static void Shake(Vector3 at, float amplitude, float seconds, float reach)
        {
            ShakeEmitter.CreateSimpleShakeEmitter(at, new Wave
            {
                amplitude = amplitude,
                frequency = 22f,
                cycleOffset = 0f
            }, seconds, reach, true);
        }

        // Both arm layers are closed on the way out, so the next line always
        // starts from a closed arm.
        public override void OnExit()
        {
            // Runs before base.OnExit so a cancelled move does not leave the Chidori lit.
            ClearChidori();
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }

        protected static void Spawn(GameObject effect, Vector3 at, float scale)
        {
            // A missing asset is skipped; the effect is spawned locally only.
            if (effect)
                EffectManager.SpawnEffect(effect,
                                          new EffectData { origin = at, scale = scale }, false);
        }

        // The same, turned by the given rotation.
        protected static void Spawn(GameObject effect, Vector3 at, Quaternion rotation, float scale)
        {
            if (effect)
                EffectManager.SpawnEffect(effect,
                                          new EffectData
                                          {
                                              origin = at, rotation = rotation, scale = scale
                                          }, false);
        }
    }
}
