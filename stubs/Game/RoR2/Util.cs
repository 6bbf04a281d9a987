// Stand-in for the game's helpers: Util (sounds recorded as events, rolls, raycasts), LayerIndex, TeleportHelper.
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static partial class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            return AkSoundEngine.PostEvent(soundString, gameObject);
        }

        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            // attackSpeedStat is ignored here, though the game passes it to the sound engine.
            return AkSoundEngine.PostEvent(soundString, gameObject);
        }

        internal static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f) return false;
            if (percentChance >= 100f) return true;
            // luck is ignored here. In the game, extra rolls are taken and the best is kept, or
            // the worst for negative luck.
            return UnityEngine.Random.Range(0f, 100f) < percentChance;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
            => forward.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId) => NetworkServer.FindLocalObject(networkInstanceId);

        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // This takes the first non-self hit in RaycastAll's unordered results, where the game
            // picks the nearest.
            foreach (var hit in Physics.RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction))
            {
                if (!hit.collider) continue;
                var box = hit.collider.GetComponent<HurtBox>();
                GameObject owner = box && box.healthComponent ? box.healthComponent.gameObject : null;
                if (bodyObject && (owner == bodyObject || hit.collider.transform.IsChildOf(bodyObject.transform))) continue;
                hitInfo = hit;
                return true;
            }
            hitInfo = default;
            return false;
        }
    }

    public partial struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => intVal >= 0 ? (LayerMask)(1 << intVal) : (LayerMask)0;
        LayerIndex(int layer) { intVal = layer; }
        public static readonly LayerIndex world = new LayerIndex(StandIn.Layers.World);
        public static readonly LayerIndex entityPrecise = new LayerIndex(StandIn.Layers.EntityPrecise);
        public static readonly LayerIndex ragdoll = new LayerIndex(StandIn.Layers.Ragdoll);
    }

    public static partial class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            if (!body) return;
            Vector3 to = targetFootPosition + (body.transform.position - body.footPosition);
            var motor = body.characterMotor;
            if (motor && motor.Motor) motor.Motor.SetPosition(to, true);
            else body.transform.position = to;
            StandIn.Events.Log("teleport", $"{body.name} to {targetFootPosition}");
        }
    }
}
