/*
 * Holds the animator layer and parameter names and the base clip durations that the skill states
 * use. Resolve returns a state name the given animator can actually play, falling back when
 * needed. ClipLength supplies durations from the table, so timings do not depend on reading clips
 * from the animator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    // Animator layer and parameter names and clip lengths the scripts depend on.
    public static class SasukeAnimator
    {
        public const string FullBody = "FullBody, Override";
        /// <summary>
        /// These playback-rate parameter names must exist in the animator exactly as written.
        /// </summary>
        public const string Rate = "Roll.playbackRate";
        public const string Gesture = "Gesture, Override";
        public const string GestureRate = "ThrowBomb.playbackRate";
        public const string FaceLayer = "Face, Override";

        // Clip lengths at speed 1.
        private static readonly Dictionary<string, float> clipLengths = new Dictionary<string, float>
        {
            { "Kusanagi1", 0.53333336f },
            { "Kusanagi2", 0.8666667f },
            { "Kusanagi3", 0.8f },
            { "Kusanagi4", 0.6f },
            { "KusanagiFinisher", 1.0666667f },
            { "AirKusanagi1", 0.73333335f },
            { "AirKusanagi2", 1f },
            { "AirKusanagi3", 0.8666667f },
            { "DiveStart", 0.3f },
            { "DiveFall", 1.3333334f },
            { "DiveLand", 0.96666664f },
            { "ChidoriStart", 0.2f },
            { "ChidoriDash", 0.4f },
            { "ChidoriEnd", 0.8f },
            { "ChibakuCast", 1.3333334f },
            { "IndraRelease", 1f },
            { "Arrive", 0.6f },
            { "Awaken", 0.5f },
            { "Land", 0.53333336f },
        };

        // The state to play, falling back when the layer or the state is
        // missing from the animator.
        public static string Resolve(Animator animator, string layerName, string stateName, string fallbackStateName)
        {
            // With no animator there is nothing to check, so the requested name is returned
            // unchanged rather than the fallback.
            if (!animator)
            {
                return stateName;
            }

            int layer = animator.GetLayerIndex(layerName);
            if (layer < 0)
            {
                return fallbackStateName;
            }

            // HasState takes a hash of the state name, which is why StringToHash is used. For
            // example, an existing layer without a KusanagiFinisher state makes this return the
            // fallback.
            if (!animator.HasState(layer, Animator.StringToHash(stateName)))
            {
                return fallbackStateName;
            }

            return stateName;
        }

        /// <summary>
        /// Unknown clip names return 1 second, so a wrong key gives a usable duration instead of
        /// throwing.
        /// </summary>
        public static float ClipLength(string clip)
        {
            if (clipLengths.TryGetValue(clip, out float length))
            {
                return length;
            }

            return 1f;
        }
    }
}
