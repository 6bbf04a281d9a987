namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    using SasukeRinneganMod.Modules;
    using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
    using KizunaMod;
    using RoR2;
    using UnityEngine;

    /// <summary>
    /// A part of a paired finisher: two spirit sword cuts, a ring of stakes around the partner,
    /// then an upward burst.
    /// </summary>
    public class KagutsuchiBladeSasuke : RinneganKizunaPart
    {
        private const float stakeHeight = 5f;
        /// <summary>
        /// One flag per cut so each delayed cut fires exactly once, however the frames fall.
        /// </summary>
        private readonly bool[] cut = new bool[2];
        private GameObject bladeMark;
        private float reach;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            // Sweep effect scale: the stand distance plus half the cut radius.
            reach = combo["standDistance"] + combo["cutRadius"] * 0.5f;
            Vector3 feet = StepTo(Frame(combo["sasukeSide"], -combo["standDistance"], 0f), forward);

            // Where the Susanoo's sword is held, published for the bond.
            bladeMark = new GameObject("KizunaSusanooBlade");
            bladeMark.transform.SetPositionAndRotation(
                feet + Vector3.up * 3.4f + right * 1.6f + forward * 1.5f,
                Quaternion.LookRotation(forward));
            // Published under "SusanooBlade" so the bond can find where the sword is held; the
            // object is destroyed in OnExit.
            Kizuna.Publish(gameObject, "SusanooBlade", bladeMark.transform);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();

            if (Passed("ribs"))
            {
                SusanooVeil.Show(gameObject, combo["stakes"] - combo["ribs"] + 0.3f, true);
                RinneganEye.Flare(gameObject, 1f);
                Util.PlaySound(SasukeSounds.susanooRise, gameObject);
                StormVoice.Say(gameObject, SasukeVoiceLines.Susanoo, 1f, true);
            }
            if (Passed("slash1")) Swing(0);
            if (Passed("slash2")) Swing(1);
            // Each cut lands cutDelay after its own slash, not when the swing starts.
            for (int i = 0; i < 2; i++)
                if (!cut[i] && fixedAge >= combo[i == 0 ? "slash1" : "slash2"] + combo["cutDelay"])
                    Cut(i);
            if (Passed("stakes")) Stakes();
            if (Passed("burst")) Last();
        }

        private void Swing(int i)
        {
            PlayCrossfade("FullBody, Override", "SusanooSlash", "Roll.playbackRate", 0.8f, 0.05f);
            Spawn(SasukeAssets.susanooSweepEffect,
                  characterBody.corePosition + Vector3.up * 0.6f,
                  Quaternion.LookRotation(forward) * Quaternion.Euler(0f, 0f, i == 0 ? -24f : 204f),
                  reach);
            Util.PlaySound(SasukeSounds.susanooSwing, gameObject);
        }

        private void Cut(int i)
        {
            cut[i] = true;
            Spawn(SasukeAssets.susanooImpactEffect, target + Vector3.up, combo["cutRadius"] * 0.45f);
            Util.PlaySound(SasukeSounds.susanooHit, gameObject);
            Shake(target, 3f, 0.25f, combo.radius * 4f);
            // Effects and sound play on every client; only the authority fires the damage.
            if (!isAuthority) return;

            BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
            blast.radius = combo["cutRadius"];
            blast.baseDamage = damageStat * combo["cutDamage"];
            blast.baseForce = 400f;
            // Each cut pushes toward its own side.
            blast.bonusForce = right * (i == 0 ? -900f : 900f) + Vector3.up * 300f;
            SasukeDamage.MarkArm(blast);
            blast.Fire();
        }

        private void Stakes()
        {
            // At least one stake, so 360 / ring never divides by zero.
            int ring = Mathf.Max(1, Mathf.RoundToInt(combo["stakeCount"]));
            // Runs ring + 1 times: the last pass places a larger stake at the target itself.
            for (int k = 0; k <= ring; k++)
            {
                Vector3 rock = k == ring
                    ? target : Kizuna.Ground(target +
                        Quaternion.Euler(0f, 360f / ring * k, 0f) * forward *
                        combo["stakeRing"], 3f, 6f);
                Spawn(SasukeAssets.entonStakesEffect, rock,
                      Quaternion.Euler(0f, 47f * k, 0f), k == ring ? 7f : 5f);
            }
            Strike(target + Vector3.up, combo["cutRadius"],
                   combo["stakeDamage"], 0f, 1f, true, true);
        }

        private void Last()
        {
            FinalStrike(Vector3.up * 1200f, true);
            Spawn(SasukeAssets.entonBurstEffect, target + Vector3.up * 1.5f, combo.radius * 0.55f);
            Shake(target, 5f, 0.6f, combo.radius * 4f);
        }

        public override void OnExit()
        {
            if (bladeMark) Object.Destroy(bladeMark);
            base.OnExit();
        }
    }
}
