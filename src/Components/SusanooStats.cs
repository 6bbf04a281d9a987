using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Counts Susanoo strings and how many manifestations were held when each began.
    public static class SusanooStats {
        private static int strikes;
        private static int manifestations;
        private static int most;

        /// <summary>
        /// held includes the string's own manifestation.
        /// </summary>
        public static void Count(int held) {
            strikes++;
            manifestations += held;
            most = Mathf.Max(most, held);
        }

        /// <summary>
        /// Resets the counters on read, so each report covers only the time since the last one.
        /// Max(1, …) avoids dividing by zero when no string was counted.
        /// </summary>
        public static string Report() {
            string report = $"\n    susanoo: {strikes} strings of 3 blows, manifestations avg "
                + $"{(float)manifestations / Mathf.Max(1, strikes):0.0}, most {most};";
            most = manifestations = strikes = 0;
            return report;
        }
    }
}
