namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds
{
    using SasukeRinneganMod.Modules;
    using SasukeRinneganMod.Survivors.SasukeRinnegan.Components;
    using KizunaMod;
    using RoR2;
    using UnityEngine;

    /// <summary>
    /// A part of a paired finisher: a series of Chidori thrusts from spots around the partner, each
    /// leaving a mark that later bursts.
    /// </summary>
    public class OutOfTimeSasuke : RinneganKizunaPart
    {
        // The playback length of one thrust.
        private const float thrustClip = 0.4f;

        private int rounds;
        private int struck;
        private int landed;
        private bool lit;
        private GameObject[] left;
        private Vector3[] marks;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            // At least one round so the arrays and loops are never empty.
            rounds = Mathf.Max(1, Mathf.RoundToInt(combo["rounds"]));
            left = new GameObject[rounds];
            marks = new Vector3[rounds];
            // Off to the opposite side: he arrives from somewhere else.
            StepTo(Frame(-combo["standSide"], -combo["standDistance"], 0f), forward);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();

            // Lit and called just before the first stroke.
            if (!lit && fixedAge >= combo["flash"] - 0.35f)
            {
                lit = true;
                LightChidori(false);
                StormVoice.Say(gameObject, SasukeVoiceLines.Chidori, 1f, true);
            }

            // While rather than if, so several rounds due in one step all fire, each at flash + n
            // × flashInterval.
            while (struck < rounds &&
                   fixedAge >= combo["flash"] + struck * combo["flashInterval"])
                Thrust(struck++);
            if (Passed("away")) Away();
            // Echoes are spaced two echo intervals apart: round n bursts at echoes + 2n ×
            // echoInterval.
            while (landed < rounds &&
                   fixedAge >= combo["echoes"] + landed * 2 * combo["echoInterval"])
                Echo(landed++);
            if (Passed("burst")) Last();
        }

        private void Thrust(int r)
        {
            Vector3 from = KizunaCombos.OutOfTimeSpot(combo, target, forward, r, false);
            Vector3 at = StepTo(from, target - from);
            // Every round is its own thrust, not one long reach.
            PlayCrossfade("FullBody, Override", "ChidoriEnd", "Roll.playbackRate",
                          thrustClip, 0.02f);
            // Part way toward the target, where the stroke's mark is left.
            marks[r] = Vector3.Lerp(at, target, 0.6f) + Vector3.up * 1.2f;
            if (SasukeAssets.blackChidoriPrefab)
            {
                left[r] = Object.Instantiate(SasukeAssets.blackChidoriPrefab, marks[r],
                                             Quaternion.identity);
                left[r].transform.localScale *= 1.6f;
            }
            Util.PlaySound(SasukeSounds.chidoriDash, gameObject);
        }

        private void Away()
        {
            ClearChidori();
            StepTo(Frame(-combo["standSide"], -combo["standDistance"], 0f), -forward);
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.1f);
        }

        private void Echo(int r)
        {
            // The mark is removed when its echo bursts; OnExit clears any still left if the state
            // ends first.
            if (left[r]) Object.Destroy(left[r]);
            left[r] = null;
            Vector3 at = marks[r];
            Spawn(SasukeAssets.blackChidoriBurstEffect, at, combo["echoRadius"] * 0.55f);
            LightningBolt.Create(at, target + Vector3.up, 0.35f, 0.3f, true, true);
            Shake(target, 2f, 0.15f, combo.radius * 3f);
            Strike(at, combo["echoRadius"], combo["echoDamage"], 300f, 1f, true);
        }

        private void Last()
        {
            FinalStrike(Vector3.up * 1000f);
            Spawn(SasukeAssets.blackChidoriBurstEffect, target + Vector3.up, combo.radius * 0.55f);
            Fold(target + Vector3.up * 1.5f, 3f);
            Util.PlaySound(SasukeSounds.chidoriBlast, gameObject);
        }

        public override void OnExit()
        {
            if (left != null)
                foreach (GameObject one in left) if (one) Object.Destroy(one);
            base.OnExit();
        }
    }
}
