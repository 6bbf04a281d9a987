using System;
using EntityStates;
using RoR2;
using RoR2.Audio;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using SasukeRinneganMod.Modules;
using KizunaMod;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
    // The opening. The Susanoo flies in from far down range and lands behind
    // Sasuke, who is hidden on its riding point. The orb flares, he leaps off
    // onto the floor, his eye flares, and the Susanoo folds away.
    //
    // When the partner's entrance scene is awaited, that scene runs instead
    // and he only appears in it.

    public class SasukeIntro : BaseState
    {
        // How long it waits for the screen to be free before starting anyway.
        const float maxWait = 6f;

        // How far behind him, along his facing, the Susanoo lands.
        const float landBehind = 5.5f;

        const float flyFrom = 190f;          // how far away it comes in from ...
        const float flyHeight = 58f;        // ... how high up ...
        const float flyTime = 2.8f;         // ... and how long the flight takes.
        const float hoverAbove = 6f;        // At the end of the flight it sits this far above where it lands.
        const float landTime = 0.6f;        // How long it takes to come down.
        const float landedAt = 3.4f;        // It is down by then.

        const float gemAt = 3.6000001f;     // The orb flares.
        const float jumpAt = 3.95f;         // He leaps off.
        const float dropTime = 0.66f;       // How long it takes him to come down.
        const float groundAt = 4.61f;       // He is standing on the floor.

        /// <summary>
        /// The landing move starts this long before he touches the floor, at 4.61 - 0.20 = 4.41, so
        /// it is under way when he arrives.
        /// </summary>
        const float arriveLead = 0.20f;
        const float arriveDuration = 0.6f;

        const float eyeAt = 5.06f;          // The cut to his eye.
        const float flareAt = 5.2599998f;   // One flare from it.
        const float foldAt = 6.0099998f;    // The Susanoo folds away.
        const float fadeTime = 0.9f;
        /// <summary>
        /// The scene ends here at the latest; the last camera shot is keyed to it.
        /// </summary>
        const float duration = 7.16f;
        /// <summary>
        /// Before this, input neither skips the scene nor lets a skill interrupt it.
        /// </summary>
        const float skippableAfter = 4.81f;

        Transform modelBase;
        /// <summary>
        /// Kept in his own local space, so it stays right as his body moves during the scene.
        /// </summary>
        Vector3 modelBaseRest;   // where the body's own offset puts it, as the game wants it
        CharacterModel characterModel;
        Animator animator;
        RoR2.AimAnimator aimAnimator;
        IntroCamera introCamera;

        Vector3 feet;            // where his feet are standing now
        Vector3 forward;         // his facing, flattened
        bool hidden;

        bool showing;
        float showStart;

        GameObject susanoo;
        Animator susanooAnimator;
        Transform rider;
        Transform gem;
        Vector3 stand;          // Where the Susanoo lands.
        Vector3 skyFrom;        // Where it started, at the back of the shot.
        Vector3 leapFrom;       // Where he was for the leap out.

        Vector3 eye;            // Where the camera tracks.

        bool landing;
        bool landed;
        bool glinted;
        bool leapt;
        bool arriving;
        bool grounded;
        bool flared;
        bool folded;

        // The partner's shared entrance scene.
        bool together;
        /// <summary>
        /// Set once Ready has been called, so the partner is told only once.
        /// </summary>
        bool readyTold;
        /// <summary>
        /// Set once his part in the shared scene has begun; when that scene then goes, he moves on
        /// to his main state.
        /// </summary>
        bool filmed;
        float readyAt;

        float showTime { get { return fixedAge - showStart; } }

        public override void OnEnter()
        {
            base.OnEnter();

            Transform model = GetModelTransform();
            modelBase = modelLocator ? modelLocator.modelBaseTransform : null;
            // He is hidden on the Susanoo and moved about by the model base, so its resting place
            // is stored to put it back afterwards.
            modelBaseRest = modelBase ? transform.InverseTransformPoint(modelBase.position) : Vector3.zero;

            feet = characterBody.footPosition;
            forward = characterDirection ? characterDirection.forward : transform.forward;
            forward.y = 0f;
            // Flattened to the floor; a facing that is straight up or down falls back to world
            // forward so the shots and the landing point still have a direction.
            forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;

            stand = feet - forward * landBehind;
            // The landing point is dropped onto the floor if there is floor within 4 above to 8
            // below it; otherwise it stays level with his feet.
            if (Physics.Raycast(stand + Vector3.up * 4f, Vector3.down,
                                out RaycastHit ground, 12f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                stand = ground.point;
            }
            // For example, with him facing +z it starts 190 back along -z from where it lands and
            // 58 up.
            skyFrom = stand - forward * flyFrom + Vector3.up * flyHeight;
            eye = skyFrom;

            characterModel = model ? model.GetComponent<CharacterModel>() : null;
            if (characterModel)
            {
                // Hiding counts up and Reveal counts it back down once, so other hiders keep their
                // own counts.
                characterModel.invisibilityCount++;
                hidden = true;
            }

            animator = GetModelAnimator();

            // The aim animator is switched off for the scene so it does not bend him towards his aim.
            aimAnimator = GetAimAnimator();
            if (aimAnimator)
            {
                aimAnimator.enabled = false;
            }

            introCamera = new IntroCamera(gameObject, feet, forward, new[]
            {
                new IntroCamera.Shot(0f, 10f, 9f, 1.1f, 4f, 52f, 0f),
                new IntroCamera.Shot(flyTime, 2f, 10.5f, 1.3f, 6f, 60f, 0f),
                new IntroCamera.Shot(landedAt, -6f, 12f, 1.2f, 6.5f, 64f, 0f),
                new IntroCamera.Shot(jumpAt, -8f, 11f, 1.2f, 7f, 62f, 0f),
                new IntroCamera.Shot(4.76f, -10f, 5.2f, 1.0f, 1.25f, 52f, 0f),
                // Into his eye.
                new IntroCamera.Shot(eyeAt, -15f, 1.05f, 1.56f, 1.53f, 30f, 0f),
                new IntroCamera.Shot(5.8599997f, -17f, 0.9f, 1.56f, 1.53f, 28f, 0f),
                new IntroCamera.Shot(6.5099998f, -75f, 4.6f, 1.6f, 1.5f, 50f, 0f),
                new IntroCamera.Shot(duration, -176f, 6.5f, 1.8f, 2f, 55f, 0f),
            });
            introCamera.track = skyFrom;
            introCamera.trackWeight = 1f;

            if (NetworkServer.active)
            {
                // Only the server changes buffs; OnExit takes it off under the same test.
                characterBody.AddBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility);
            }
            if (isAuthority && characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
            }

            // Read once on entry; only Together clears it later, when the partner's scene never
            // comes.
            together = KizunaEntrance.Awaited(characterBody);
        }

        public override void Update()
        {
            base.Update();
            if (together)
            {
                return;
            }
            // Until the show starts everything is held at its first frame.
            float t = showing ? age - showStart : 0f;
            MoveSusanoo(t);
            MoveModel(t);

            // The camera follows the Susanoo while it is in the air, then him, then lets go.
            Vector3 target = eye;
            float weight = 1f;
            // 3.2 lies between the end of the flight (2.8) and the touchdown (3.4), so the camera
            // leaves the Susanoo as it settles.
            if (t < 3.2f)
            {
                target = susanoo ? susanoo.transform.position + Vector3.up * 6f : skyFrom;
            }
            else if (t < groundAt)
            {
                target = modelBase ? modelBase.position + Vector3.up * 1.1f : feet;
            }
            else
            {
                // After he is on the floor the tracking fades out over 0.3 seconds, leaving the
                // set shots.
                weight = 1f - Mathf.Clamp01((t - groundAt) / 0.30f);
            }
            // Eased towards the target at a rate that does not depend on frame rate; before the
            // show starts it jumps straight there.
            eye = showing ? Vector3.Lerp(eye, target, 1f - Mathf.Exp(-10f * Time.deltaTime)) : target;
            introCamera.track = eye;
            introCamera.trackWeight = weight;

            introCamera.Update(t);
        }

        void MoveSusanoo(float t)
        {
            if (!susanoo || folded)
            {
                return;
            }
            Vector3 hoverAt = stand + Vector3.up * hoverAbove;

            if (t < flyTime)
            {
                // The flight in, turning level towards the end.
                float u = t / flyTime;
                // Ease-out: fast at first, slowing into the hover.
                float eased = 1f - Mathf.Pow(1f - u, 2.2f);
                susanoo.transform.position = Vector3.Lerp(skyFrom, hoverAt, eased);
                // It turns from its line of flight to his facing over the last 45% of the flight.
                susanoo.transform.rotation = Quaternion.Slerp(
                    Quaternion.LookRotation((hoverAt - skyFrom).normalized),
                    Quaternion.LookRotation(forward),
                    Mathf.SmoothStep(0f, 1f, (u - 0.55f) / 0.45f));
            }
            else
            {
                // Coming down onto the ground.
                float u = Mathf.Clamp01((t - flyTime) / landTime);
                // Ease-out, u(2 - u): 0 to 1 with a soft stop.
                susanoo.transform.position = Vector3.Lerp(hoverAt, stand, u * (2f - u));
                susanoo.transform.rotation = Quaternion.LookRotation(forward);
            }
        }

        void MoveModel(float t)
        {
            if (!modelBase)
            {
                return;
            }
            Vector3 restAt = transform.TransformPoint(modelBaseRest);

            // Without a riding point he is never moved off his rest, so he just appears where he
            // stands.
            if (t >= groundAt || !rider)
            {
                modelBase.position = restAt;
                return;
            }

            if (t < jumpAt)
            {
                // Still on it: on the riding point until he jumps off.
                modelBase.position = rider.position;
                // Kept each frame so the leap starts from wherever the riding point was last.
                leapFrom = rider.position;
                return;
            }

            // The leap: out from the riding point down to where he stands.
            float u = (t - jumpAt) / dropTime;
            // Across the ground it eases out while it falls as u², so he leaves level and drops
            // faster, like a jump off the edge.
            Vector3 at = Vector3.Lerp(leapFrom, restAt, u * (2f - u));
            at.y = Mathf.Lerp(leapFrom.y, restAt.y, u * u);
            modelBase.position = at;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // He is held in place through the scene but may still fall, so he is not left
                // hanging in the air.
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
            }

            if (together)
            {
                Together();
                return;
            }

            if (!showing)
            {
                // It waits until the screen is free or the limit runs out.
                if (!IntroCamera.ScreenClear() && fixedAge < maxWait)
                {
                    return;
                }
                showing = true;
                // The times that follow are measured from here, not from when the state started.
                showStart = fixedAge;
                MakeSusanoo();
            }

            float t = showTime;

            // Each step below runs once, guarded by its flag, and in order of time, so a long
            // frame that passes several marks plays each of them.
            if (!landing && t >= flyTime)
            {
                landing = true;
                if (susanooAnimator)
                {
                    susanooAnimator.CrossFadeInFixedTime("Land", 0.15f);
                }
                Util.PlaySound(SasukeSounds.susanooSwing, gameObject);
            }

            if (!landed && t >= landedAt)
            {
                landed = true;
                Touchdown();
            }

            if (!glinted && t >= gemAt)
            {
                glinted = true;
                // One flare on the orb.
                if (gem && SasukeAssets.rinneganFlarePrefab)
                {
                    // Parented to the orb so it moves with it; it is gone again in about 0.6
                    // seconds.
                    GameObject flare = UnityEngine.Object.Instantiate(SasukeAssets.rinneganFlarePrefab, gem);
                    flare.transform.localPosition = Vector3.zero;
                    flare.transform.localScale = Vector3.one * 6f;
                    UnityEngine.Object.Destroy(flare, 0.5999999f);
                }
            }

            if (!leapt && t >= jumpAt)
            {
                leapt = true;
                // He becomes visible as the leap starts, while he is still at the riding point.
                Reveal();
                Air(true);

                if (SasukeAssets.swapEffect)
                {
                    EffectManager.SpawnEffect(SasukeAssets.swapEffect, new EffectData
                    {
                        origin = gem ? gem.position + forward * 0.6f : leapFrom + forward * 1.2f,
                        scale = 1f,
                    }, false);
                }
                Util.PlaySound(SasukeSounds.kusanagiSwing, gameObject);
            }

            if (!arriving && t >= groundAt - arriveLead)
            {
                arriving = true;
                PlayCrossfade("FullBody, Override", "Arrive", "Roll.playbackRate", arriveDuration, 0.05f);
            }

            if (!grounded && t >= groundAt)
            {
                grounded = true;
                Air(false);

                if (SasukeAssets.chidoriBurstEffect)
                {
                    EffectManager.SpawnEffect(SasukeAssets.chidoriBurstEffect, new EffectData
                    {
                        origin = feet + Vector3.up * 0.2f,
                        scale = 1.4f,
                    }, false);
                }
                ShakeEmitter.CreateSimpleShakeEmitter(
                    feet,
                    new Wave { amplitude = 1.5f, frequency = 24f, cycleOffset = 0f },
                    0.2f,
                    20f,
                    true);
            }

            if (!flared && t >= flareAt)
            {
                flared = true;
                // One flare from his eye, and his intro line.
                RinneganEye.Flare(gameObject, 0.7f);
                Util.PlaySound(SasukeSounds.swap, gameObject);
                StormVoice.Say(gameObject, SasukeVoiceLines.Intro, 1f, true);
            }

            if (!folded && t >= foldAt)
            {
                Fold(fadeTime);
            }

            // Only the authority ends the state; the others follow the change from it.
            if (!isAuthority)
            {
                return;
            }

            if (t >= duration || (t >= skippableAfter && WantsToGo()))
            {
                outer.SetNextStateToMain();
            }
        }

        // With the partner's entrance awaited, that scene runs instead: he waits for it and appears in it.
        void Together()
        {
            KizunaEntranceScene scene = KizunaEntrance.Scene(characterBody);
            // While the shared scene exists this state only waits on it.
            if (scene)
            {
                bool watching = scene.Watching(characterBody);
                if (!filmed)
                {
                    filmed = true;
                    // If the scene is not filming him he is shown at once and not kept hidden.
                    if (!watching)
                    {
                        Reveal();
                    }
                }
                // He stays hidden until the scene reaches him.
                if (watching && hidden && scene.time >= 3.1f)
                {
                    Appear();
                }
                return;
            }

            // The scene has ended.
            if (filmed)
            {
                if (isAuthority) outer.SetNextStateToMain();
                return;
            }
            if (!readyTold)
            {
                // Like his own intro, it waits up to maxWait for the screen to be free before
                // saying it is ready.
                if (!IntroCamera.ScreenClear() && fixedAge < maxWait) return;
                readyTold = true;
                readyAt = fixedAge;
                KizunaEntrance.Ready(characterBody);
                return;
            }
            // No scene was opened at all: he plays his own intro instead.
            if (fixedAge - readyAt > 8f) { together = false; return; }
        }

        void MakeSusanoo()
        {
            if (!SasukeAssets.perfectSusanooPrefab)
            {
                return;
            }

            // Spawned in the sky at the back of the shot.
            susanoo = UnityEngine.Object.Instantiate(SasukeAssets.perfectSusanooPrefab, skyFrom, Quaternion.LookRotation(forward));
            susanooAnimator = susanoo.GetComponentInChildren<Animator>();
            // Inactive children are searched too; a part with neither name leaves that field null,
            // and the steps that use it are skipped.
            foreach (Transform child in susanoo.GetComponentsInChildren<Transform>(true))
            {
                if (child.name == "Rider")
                {
                    rider = child;
                }
                else if (child.name == "Gem")
                {
                    gem = child;
                }
            }

            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
        }

        // The hit when it comes down: the impact effect and a shake, where the floor is.
        void Touchdown()
        {
            if (susanooAnimator)
            {
                susanooAnimator.CrossFadeInFixedTime("Idle", 0.35f);
            }
            if (SasukeAssets.susanooImpactEffect)
            {
                EffectManager.SpawnEffect(SasukeAssets.susanooImpactEffect, new EffectData
                {
                    origin = stand + Vector3.up * 0.2f,
                    scale = 7f,
                }, false);
            }
            ShakeEmitter.CreateSimpleShakeEmitter(stand,
                new Wave { amplitude = 4f, frequency = 16f, cycleOffset = 0f }, 0.5f, 60f, true);
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);

        }

        void Air(bool inAir)
        {
            if (!animator)
            {
                return;
            }
            animator.SetBool(AnimationParameters.isGrounded, !inAir);
            animator.SetFloat(AnimationParameters.upSpeed, inAir ? -12f : 0f);
        }

        // It folds away and fades out over the given time.
        void Fold(float seconds)
        {
            // Set even with no Susanoo, so neither the timed step nor OnExit tries again.
            folded = true;
            if (!susanoo)
            {
                return;
            }
            if (susanooAnimator)
            {
                susanooAnimator.CrossFadeInFixedTime("Fold", 0.2f);
            }
            SceneryFade.Begin(susanoo, seconds);
            // It is handed to the fade and dropped here, so MoveSusanoo no longer moves it.
            susanoo = null;
            Util.PlaySound(SasukeSounds.susanooSwing, gameObject);
        }

        // Showing him in the partner's scene: the swap effect and a flare from his eye.
        void Appear()
        {
            Reveal();
            if (SasukeAssets.swapEffect)
            {
                EffectManager.SpawnEffect(SasukeAssets.swapEffect, new EffectData
                {
                    origin = characterBody.footPosition + Vector3.up * 1f,
                    scale = 1f,
                }, false);
            }
            RinneganEye.Flare(gameObject, 0.7f);
        }

        void Reveal()
        {
            // The hidden flag keeps the invisibility count from going down twice.
            if (!hidden)
            {
                return;
            }
            hidden = false;
            if (characterModel)
            {
                characterModel.invisibilityCount--;
            }
        }

        // Any input moves on early.
        bool WantsToGo()
        {
            if (!inputBank)
            {
                return false;
            }
            // 0.04 is a stick push of 0.2, so small drift does not count.
            return inputBank.moveVector.sqrMagnitude > 0.04f
                || inputBank.jump.down || inputBank.sprint.down
                || inputBank.skill1.down || inputBank.skill2.down
                || inputBank.skill3.down || inputBank.skill4.down;
        }

        public override void OnExit()
        {
            Reveal();
            Air(false);
            // Normally it has been put away already; this is for a run that is cut short.
            if (!folded)
            {
                // A short fold, so a scene cut off early does not leave the Susanoo standing.
                Fold(0.35f);
            }
            if (modelBase)
            {
                modelBase.position = transform.TransformPoint(modelBaseRest);
            }
            if (aimAnimator)
            {
                aimAnimator.enabled = true;
            }
            introCamera.Release(0.6f);
            if (NetworkServer.active)
            {
                characterBody.RemoveBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility);
            }
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until it can be skipped only death interrupts it; after that, skills can.
            return (showing && showTime >= skippableAfter) ? InterruptPriority.Skill : InterruptPriority.Death;
        }
    }
}
