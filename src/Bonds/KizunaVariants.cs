using KinematicCharacterController;
using KizunaMod;
using RoR2;
using RoR2.Projectile;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    /// <summary>
    /// Base for the duo-move states. The heading taken on entry is reapplied every tick, so the
    /// body keeps it until StepTo sets a new one.
    /// </summary>
    public abstract class RinneganKizunaPart : KizunaPart
    {
        protected static readonly Color rim = new Color(0.7f, 0.45f, 1f);
        protected static readonly Color fill = new Color(0.08f, 0.03f, 0.16f, 0.4f);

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

        /// <summary>
        /// Only true while the "Body" state machine is running one of these parts. A null body
        /// gives false.
        /// </summary>
        public static bool Going(CharacterBody body)
        {
            EntityStateMachine machine = body ? EntityStateMachine.FindByCustomName(body.gameObject, "Body") : null;
            return machine && machine.state is RinneganKizunaPart;
        }

        protected static void Fold(Vector3 at, float scale = 1f)
        {
            if (SasukeAssets.swapEffect) EffectManager.SpawnEffect(SasukeAssets.swapEffect, new EffectData { origin = at, scale = scale }, false);
        }

        /// <summary>
        /// The afterimage and the first fold are made before the move, so they stay at the old
        /// spot. Returns the point Appear actually chose, which can differ from the requested feet.
        /// </summary>
        protected Vector3 StepTo(Vector3 feet, Vector3 face)
        {
            Vector3 leaving = characterBody.footPosition;
            Afterimage.SpawnAt(gameObject, leaving, rim, fill, 0.35f);
            Fold(leaving + Vector3.up);
            Vector3 arrived = Appear(feet);
            facing = Kizuna.Level(face, forward);
            Face(facing);
            Fold(arrived + Vector3.up);
            Util.PlaySound(SasukeSounds.swap, gameObject);
            return arrived;
        }

        /// <summary>
        /// Only the authority moves the body. Every instance plays the effects, at the requested
        /// point rather than where the body lands.
        /// </summary>
        protected void StepInto(Vector3 feet)
        {
            Vector3 leaving = characterBody.footPosition;
            Afterimage.SpawnAt(gameObject, leaving, rim, fill, 0.35f);
            Fold(leaving + Vector3.up);
            if (isAuthority)
            {
                TeleportHelper.TeleportBody(characterBody, feet);
                if (characterMotor)
                {
                    // Zeroing velocity and briefly ungrounding stops carried momentum or ground
                    // snapping from undoing the teleport.
                    characterMotor.velocity = Vector3.zero;
                    characterMotor.Motor.ForceUnground(0.1f);
                }
            }
            Fold(feet + Vector3.up);
            Util.PlaySound(SasukeSounds.swap, gameObject);
        }

        protected void LightChidori(bool enton = false)
        {
            SasukeCast.Get(gameObject).Light(GetModelChildLocator(), enton ? SasukeAssets.entonChidoriPrefab : SasukeAssets.blackChidoriPrefab, "ChidoriPoint");
            Util.PlaySound(SasukeSounds.bladeCrackle, gameObject);
        }

        protected void ClearChidori()
        {
            SasukeCast held = GetComponent<SasukeCast>();
            if (held) held.Clear();
        }

        protected void Strike(Vector3 at, float radius, float coefficient, float force = 0f, float proc = 1f, bool stun = false, bool amaterasu = false)
        {
            // Only the authority fires, so the blast lands once. Damage is damageStat times
            // coefficient, e.g. 12 × 3 = 36.
            if (!isAuthority) return;
            DamageTypeCombo type = DamageTypeCombo.GenericSpecial;
            // The stun flag is OR'd in so the hit keeps its GenericSpecial type.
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

        /// <summary>
        /// Position, radius and damage come from FinalBlast. Only the force and push are overridden
        /// here, plus the long-stun mark.
        /// </summary>
        protected void FinalStrike(Vector3 push, bool amaterasu = false)
        {
            if (!isAuthority) return;
            DamageTypeCombo type = DamageTypeCombo.GenericSpecial;
            type.damageType |= DamageType.Stun1s;
            BlastAttack blast = FinalBlast(type);
            blast.baseForce = 1200f;
            blast.bonusForce = push;
            KizunaMarks.Mark(blast, KizunaMarks.longStun);
            if (amaterasu) SasukeDamage.MarkAmaterasu(blast);
            blast.Fire();
        }

        protected static void Shake(Vector3 at, float amplitude, float seconds, float reach)
        {
            ShakeEmitter.CreateSimpleShakeEmitter(at, new Wave { amplitude = amplitude, frequency = 22f, cycleOffset = 0f }, seconds, reach, true);
        }

        protected static void Spawn(GameObject effect, Vector3 at, float scale)
        {
            if (effect) EffectManager.SpawnEffect(effect, new EffectData { origin = at, scale = scale }, false);
        }

        protected static void Spawn(GameObject effect, Vector3 at, Quaternion rotation, float scale)
        {
            if (effect) EffectManager.SpawnEffect(effect, new EffectData { origin = at, rotation = rotation, scale = scale }, false);
        }

        public override void OnExit()
        {
            // Clearing here keeps the blade from outliving the state, whichever way the state
            // ends.
            ClearChidori();
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }
    }

    public class RinneganValley : KizunaValleyActor
    {
        private const float arcInterval = 0.05f;

        private float nextArc;

        internal static void Register()
        {
            KizunaMod.KizunaValley.Register("SixPaths", false, () => new RinneganValley());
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
            return ModelOf(Kizuna.OwnBodyPrefab("SasukeRinneganBody"), "ModelTilt");
        }

        protected override void Formed()
        {
            Sound(SasukeSounds.bladeCrackle);
        }

        protected override void Met()
        {
            Sound(SasukeSounds.chidoriDash);
            // Zero lets the first Holding tick arc at once.
            nextArc = 0f;
        }

        protected override void Holding(float share)
        {
            // Throttles to one pair of bolts per 0.05 s whatever the frame rate.
            if (Time.time < nextArc) return;
            nextArc = Time.time + arcInterval;
            float charScale = stage.CharacterScale;
            Vector3 core = stage.Core;
            LightningBolt.Create(Hand(), core, 0.04f * charScale, 0.08f, true);
            // Reach grows with share. At share 0.5 it is 0.85 × charScale.
            float reach = Mathf.Lerp(0.5f, 1.2f, share) * charScale;
            // arcInterval also sets the width growth here, from 0.03 to 0.08 × charScale at share
            // 1. Changing the interval changes the width too.
            LightningBolt.Create(core, core + Random.onUnitSphere * reach, (0.03f + arcInterval * share) * charScale, 0.1f);
        }

        protected override void Burst()
        {
            float charScale = stage.CharacterScale;
            Vector3 core = stage.Core;
            Effect(SasukeAssets.blackChidoriBurstEffect, core, 1.5f * charScale);
            for (int i = 0; i < 6; i++)
                LightningBolt.Create(core, core + Random.onUnitSphere * Random.Range(1.5f, 3f) * charScale, 0.12f * charScale, 0.3f);
        }

        protected override void Puff(Vector3 at, float size)
        {
            Effect(SasukeAssets.blackChidoriBurstEffect, at, 0.7f * size);
        }
    }

    /// <summary>
    /// Timed entrance. Each Passed flag fires its step once, when Tick's time crosses the mark.
    /// </summary>
    public class SasukeEntrance : KizunaEntranceActor
    {
        private static readonly int intensityId = Shader.PropertyToID("_Intensity");

        private const float fistGap = 0.9f;
        private const float flareAfter = 0.4f;

        private CharacterModel characterModel;
        private bool hidden;
        private GameObject susanoo;
        private Renderer[] susanooRenderers;
        private MaterialPropertyBlock block;
        private bool arrived;
        private bool flared;
        private bool risen;
        private bool punched;
        private bool clashed;
        private bool faded;

        public override void Begin()
        {
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            characterModel = model ? model.GetComponent<CharacterModel>() : null;
            // The body stays hidden until Arrive at 3.1 s.
            Hide(true);
        }

        public override void Tick(float time)
        {
            if (Passed(ref arrived, 3.1f)) Arrive();

            if (Passed(ref flared, 3.5f))
            {
                RinneganEye.Flare(body.gameObject, 0.7f);
                StormVoice.Say(body.gameObject, SasukeVoiceLines.Intro);
            }

            if (Passed(ref risen, 4f)) Rise();

            // Fades in over 4.0 to 4.7 s, e.g. time 4.35 gives 0.5. Updates stop at 4.8, leaving
            // full intensity.
            if (susanoo && !faded && time < 4.8f) Show(Mathf.Clamp01((time - 4f) / 0.7f));

            if (Passed(ref punched, 5.1f))
            {
                Play("Punch", 0.03f);
                Util.PlaySound(SasukeSounds.susanooSwing, body.gameObject);
            }
            // 0.266667 s after the punch starts, so the impact follows the swing.
            if (Passed(ref clashed, 5.366667f))
            {
                if (SasukeAssets.susanooImpactEffect) EffectManager.SpawnEffect(SasukeAssets.susanooImpactEffect, new EffectData { origin = scene.clash, scale = 11f }, false);
                Util.PlaySound(SasukeSounds.susanooHit, body.gameObject);
            }
            // The fade length reuses fistGap, 0.9 s.
            if (Passed(ref faded, 6.6f)) LetGo(fistGap);
        }

        private void Arrive()
        {
            Vector3 arrived = scene.sasukeMark;
            Hide(false);
            if (SasukeAssets.swapEffect) EffectManager.SpawnEffect(SasukeAssets.swapEffect, new EffectData { origin = arrived + Vector3.up, scale = 1f }, false);
            Util.PlaySound(SasukeSounds.swap, body.gameObject);
        }

        private void Rise()
        {
            if (!SasukeAssets.perfectSusanooPrefab) return;
            Transform fist = SasukeAssets.perfectSusanooPrefab.transform.Find("PunchKnuckles");
            Vector3 fistAtPerfect = fist ? fist.localPosition : new Vector3(fistGap, 10.7f, 3.4f);
            // Scales the model so the fist sits 17 units up. With the fallback height 10.7 the
            // scale is about 1.59. The floor of 1 keeps the scale at no more than 17.
            float comingDown = 17f / Mathf.Max(1f, fistAtPerfect.y);
            // Faces back along -right, toward the clash.
            Quaternion facing = Quaternion.LookRotation(-scene.right);
            // Offsets the root by the rotated, scaled fist position, so the fist lands at clash +
            // right × fistGap. This relies on PunchKnuckles being a direct child, which Find with
            // a plain name requires.
            Vector3 placed = scene.clash + scene.right * fistGap - facing * (fistAtPerfect * comingDown);
            susanoo = Object.Instantiate(SasukeAssets.perfectSusanooPrefab, placed, facing);
            susanoo.transform.localScale = Vector3.one * comingDown;
            susanooRenderers = susanoo.GetComponentsInChildren<Renderer>(true);
            block = new MaterialPropertyBlock();
            Play("Ready", 0f);
            Show(0f);
            Util.PlaySound(SasukeSounds.susanooRise, body.gameObject);
        }

        private void Show(float level)
        {
            // No-op before Rise has run.
            if (susanooRenderers == null) return;
            block.SetFloat(intensityId, level);
            foreach (Renderer renderer in susanooRenderers)
                if (renderer && !(renderer is ParticleSystemRenderer)) renderer.SetPropertyBlock(block);
        }

        private void LetGo(float seconds)
        {
            if (susanoo) SceneryFade.Begin(susanoo, seconds);
            // Cleared so Show and Play stop touching an object SceneryFade now owns.
            susanoo = null;
        }

        private void Play(string state, float blend)
        {
            Animator animator = susanoo ? susanoo.GetComponentInChildren<Animator>() : null;
            if (!animator) return;
            // A blend of zero restarts the state from its first frame instead of crossfading.
            if (blend > 0f) animator.CrossFadeInFixedTime(state, blend);
            else animator.Play(state, 0, 0f);
        }

        private void Hide(bool hide)
        {
            // The hidden flag keeps at most one invisibility count outstanding. End's Hide(false)
            // balances it even if Arrive never ran.
            if (hidden == hide || !characterModel) return;
            hidden = hide;
            characterModel.invisibilityCount += hide ? 1 : -1;
        }

        public override void End()
        {
            // A short fade for an entrance cut off early. It does nothing once the 6.6 s LetGo has
            // run.
            LetGo(0.3f);
            Hide(false);
        }
    }
}
