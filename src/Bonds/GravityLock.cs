/*
 * Two components hold an enemy in place and show the hold. GravityLock runs only on the server. On
 * its first physics tick it picks a hold point and marks the enemy with the locked buff. On each
 * later tick it pulls a movable enemy toward that point and stuns it. When it is destroyed it
 * releases the enemy and removes the buffs. GravityBallLook, on the body itself, grows a sphere
 * around it while the locked buff is present, then shrinks it and removes itself.
 */
using System.Linq;
using KinematicCharacterController;
using KizunaMod;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    public class GravityLock : MonoBehaviour
    {
        private const float pullSpeed = 40f;

        public CharacterBody enemy;
        public CharacterBody ally;
        /// <summary>
        /// This is compared against Time.fixedTime, and the lock ends on the first tick at or past
        /// it.
        /// </summary>
        public float until;

        private Vector3 point;
        private bool movable;
        private bool started;

        private void FixedUpdate()
        {
            if (!NetworkServer.active) return;

            if (!started)
            {
                started = true;
                if (!enemy)
                {
                    Destroy(gameObject);
                    return;
                }
                // Bosses, champions and bodies with neither motor type are never moved; they get
                // the gravity buff instead and stay at their current height.
                movable = !enemy.isBoss && !enemy.isChampion && (enemy.characterMotor || enemy.GetComponent<RigidbodyMotor>());
                point = enemy.corePosition + Vector3.up * (movable ? RinneganGift.lift : 0f);
                enemy.AddBuff(RinneganGift.lockedBuff);
                if (!movable) enemy.AddBuff(SasukeBuffs.gravityBuff);
                if (SasukeAssets.chibakuPullEffect) EffectManager.SpawnEffect(SasukeAssets.chibakuPullEffect, new EffectData { origin = point, scale = 4f }, true);
            }

            if (!KizunaKit.Alive(enemy) || Time.fixedTime >= until)
            {
                Destroy(gameObject);
                return;
            }
            if (!movable) return;

            // The velocity closes the gap in 0.15 seconds, capped at 40. For example, 3 units away
            // gives 20 per second, while 10 units would give 66.7 and is clamped to 40.
            Vector3 pull = Vector3.ClampMagnitude((point - enemy.corePosition) / 0.15f, pullSpeed);
            if (enemy.characterMotor)
            {
                // A grounded motor would hold the body down, so it is briefly ungrounded to let
                // the upward pull act.
                if (enemy.characterMotor.isGrounded) enemy.characterMotor.Motor.ForceUnground(0.1f);
                enemy.characterMotor.velocity = pull;
            }
            else if (enemy.rigidbody) enemy.rigidbody.velocity = pull;
            SetStateOnHurt state = enemy.GetComponent<SetStateOnHurt>();
            // The short stun is reapplied every tick, so the enemy stays stunned for the whole
            // lock.
            if (state && state.canBeStunned) state.SetStun(0.3f);
        }

        private void OnDestroy()
        {
            if (!NetworkServer.active || !enemy) return;
            RinneganGift.Release(enemy);
            if (enemy.HasBuff(RinneganGift.lockedBuff)) enemy.RemoveBuff(RinneganGift.lockedBuff);
            // The gravity buff was only added for unmovable enemies, so it is only removed in that
            // case.
            if (!movable && enemy.HasBuff(SasukeBuffs.gravityBuff)) enemy.RemoveBuff(SasukeBuffs.gravityBuff);
            if (SasukeAssets.chibakuCrushEffect && KizunaKit.Alive(enemy)) EffectManager.SpawnEffect(SasukeAssets.chibakuCrushEffect, new EffectData { origin = enemy.corePosition, scale = 3f }, true);
        }
    }

    public class GravityBallLook : MonoBehaviour
    {
        private CharacterBody body;
        private GameObject sphere;
        private Transform rock;
        private float size;
        private float grown;
        private float shell = 1f;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            sphere = Instantiate(SasukeAssets.chibakuPrefab, body.corePosition, Quaternion.identity);
            rock = sphere.transform.Find("Rock");
            // A radius of 2 gives a target size of 3.6, bounded to the range 1.5 to 6.
            size = Mathf.Clamp(body.bestFitRadius * 1.8f, 1.5f, 6f);
            shell = 0f;
            foreach (MeshFilter filter in sphere.GetComponentsInChildren<MeshFilter>())
            {
                if (!filter.sharedMesh) continue;
                if (rock && filter.transform.IsChildOf(rock)) continue;
                Vector3 full = Vector3.Scale(filter.sharedMesh.bounds.size, filter.transform.lossyScale);
                // The shell is the widest horizontal extent of the sphere's meshes, excluding the
                // rock. It normalises the scale so the sphere spans size times 1.15, and 4.5 is
                // used if the meshes are near empty.
                shell = Mathf.Max(shell, full.x, full.z);
            }
            if (shell < 0.5f) shell = 4.5f;
        }

        private void Update()
        {
            bool held = body && body.healthComponent && body.healthComponent.alive && body.HasBuff(RinneganGift.lockedBuff);
            // The sphere grows fully in 0.4 seconds and shrinks in 0.2 seconds.
            grown = Mathf.MoveTowards(grown, held ? 1f : 0f, Time.deltaTime / (held ? 0.4f : 0.2f));

            if (sphere && body) sphere.transform.position = body.corePosition;

            float scale = size * 1.15f / shell * Mathf.SmoothStep(0f, 1f, grown);
            if (sphere) sphere.transform.localScale = Vector3.one * Mathf.Max(0.001f, scale);
            if (rock)
            {
                // Dividing by the sphere's scale cancels the scale the rock inherits from its
                // parent, so the rock's size follows size and growth alone.
                rock.localScale = Vector3.one * (scale > 0.001f ? size / scale : 0f) * Mathf.SmoothStep(0f, 1f, grown);
                rock.Rotate(Vector3.up, 40f * Time.deltaTime, Space.World);
            }

            // Only this component is removed, and OnDestroy then destroys the sphere it created.
            if (!held && grown <= 0f) Destroy(this);
        }

        private void OnDestroy()
        {
            if (sphere) Destroy(sphere);
        }
    }
}
