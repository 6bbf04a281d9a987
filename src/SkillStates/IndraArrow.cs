/*
 * The first stage of a gauge-spending ultimate. On enter, the authority turns the current gauge
 * into a power value, while the server empties the gauge and applies the indra buff for 2.5 s.
 * Every copy starts the Susanoo and plays the flare, sound and voice. After one second, the
 * authority chooses a point and hands power, point and sphere flag to IndraLoose. The point is an
 * active Chibaku Tensei within 12° of the aim, or failing that the result of Landing.
 * ModifyNextState records that handoff so OnExit leaves the Susanoo running for the next stage.
 */
using EntityStates;
using RoR2;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Ogi;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates
{
    public class IndraArrow : BaseSkillState, IOgiState
    {
        private float power;
        private bool loosing;

        public override void OnEnter()
        {
            base.OnEnter();

            // Only the authority reads the gauge; the power value reaches other copies through
            // serialization, before the server's SpendAll empties the gauge.
            if (isAuthority) power = OgiController.Power(characterBody, OgiController.Gauge(characterBody));
            if (NetworkServer.active)
            {
                OgiGauge.SpendAll(characterBody);
                characterBody.AddTimedBuff(SasukeBuffs.indraBuff, 2.5f);
            }

            IndraSusanoo.Begin(gameObject, 1f, isAuthority);
            RinneganEye.Flare(gameObject, 1f);
            Util.PlaySound(SasukeSounds.susanooRise, gameObject);
            StormVoice.Say(gameObject, SasukeVoiceLines.Susanoo, 1f, true);
        }

        public void Again()
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // One-second wind-up; only the authority advances the state.
            if (!isAuthority || fixedAge < 1f) return;

            Ray aim = GetAimRay();
            Vector3 at;
            // Targets the sphere only when the aim is within 12° of the direction to it.
            bool atSphere = ChibakuTensei.Going(gameObject, out at) && Vector3.Angle(aim.direction, at - aim.origin) <= 12f;
            Vector3 to = atSphere ? at : Landing(aim);
            outer.SetNextState(new IndraLoose { power = power, to = to, sphere = atSphere });
        }

        /// <summary>
        /// First tries a precise ray of 150 against world and hurtboxes, returning a hit body's
        /// core if a body was hit. Failing that, a sphere cast of radius 3 keeps the farthest
        /// hittable enemy, since found starts at -1 so a zero-distance overlap still counts. With
        /// no hit at all, the point 150 along the aim is used.
        /// </summary>
        private Vector3 Landing(Ray aim)
        {
            if (Util.CharacterRaycast(gameObject, aim, out RaycastHit hit, 150f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                HurtBox box = hit.collider ? hit.collider.GetComponent<HurtBox>() : null;
                return box && box.healthComponent && box.healthComponent.body ? box.healthComponent.body.corePosition : hit.point;
            }

            TeamIndex team = GetTeam();
            float found = -1f;
            Vector3 point = aim.GetPoint(150f);
            foreach (RaycastHit h in Physics.SphereCastAll(aim, 3f, 150f, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox box = h.collider.GetComponent<HurtBox>();
                HealthComponent health = box ? box.healthComponent : null;
                if (!health || !health.alive || health.gameObject == gameObject || !FriendlyFireManager.ShouldDirectHitProceed(health, team)) continue;
                if (h.distance <= found) continue;
                found = h.distance;
                point = health.body ? health.body.corePosition : h.point;
            }
            return point;
        }

        public override void ModifyNextState(EntityState nextState)
        {
            base.ModifyNextState(nextState);
            // Set before OnExit runs, which lets OnExit tell a handoff from an interruption.
            loosing = nextState is IndraLoose;
        }

        public override void OnExit()
        {
            // IndraLoose ends the Susanoo itself, so it is ended here only when this state is
            // interrupted.
            if (!loosing) IndraSusanoo.End(gameObject, 0.3f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(power);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            power = reader.ReadSingle();
        }
    }
}
