using System.Collections.Generic;
using System.IO;
using R2API;
using UnityEngine;

namespace SasukeRinneganMod.Modules
{
    // His voice lines and sound effects from his own Wwise banks (shipped beside the mod).
    public static class StormVoice
    {
        // The voice volume the banks read on each line (0-100).
        private const string volumeParameter = "Volume_SasukeRinneganVoice";

        private static bool sfxLoaded;
        private static readonly Dictionary<string, int> turns = new Dictionary<string, int>();

        public static void Init(string voiceBankFile, string sfxBankFile)
        {
            LoadBank(voiceBankFile);
            sfxLoaded = LoadBank(sfxBankFile);
        }

        private static bool LoadBank(string file)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(StormVoice).Assembly.Location), file);
            if (!File.Exists(path))
            {
                Log.Warning("no sound bank " + file + " beside the mod");
                return false;
            }
            SoundAPI.SoundBanks.Add(File.ReadAllBytes(path));
            return true;
        }

        // One line of the pool, at the given volume. An interrupting line cuts the one he is saying;
        // otherwise a line never talks over another.
        public static void Say(GameObject owner, string[] lines, float volume = 1f, bool interrupt = false)
        {
            if (!owner || lines == null || lines.Length == 0) return;
            Speak(owner, lines[Random.Range(0, lines.Length)], volume, interrupt);
        }

        // The pool's lines in order, one per call, each key keeping its own place.
        public static void SayInTurn(GameObject owner, string[] lines, string turnKey, bool interrupt)
        {
            if (!owner || lines == null || lines.Length == 0) return;
            turns.TryGetValue(turnKey, out int turn);
            turns[turnKey] = turn + 1;
            Speak(owner, lines[turn % lines.Length], 1f, interrupt);
        }

        private static void Speak(GameObject owner, string line, float volume, bool interrupt)
        {
            if (!VoiceBox.Free(owner, interrupt)) return;
            AkSoundEngine.SetRTPCValue(volumeParameter, 100f * Mathf.Clamp01(volume), owner);
            VoiceBox.Said(owner, AkSoundEngine.PostEvent(line, owner));
        }

        // One of his own variants when his sfx bank is loaded, else the game's stock event.
        public static string Sfx(string[] ownVariants, string stockEvent)
        {
            if (!sfxLoaded || ownVariants == null || ownVariants.Length == 0) return stockEvent;
            return ownVariants[Random.Range(0, ownVariants.Length)];
        }
    }

    // The line each object is saying, so it can be cut or waited for.
    public static class VoiceBox
    {
        // About how long one of his lines runs.
        private const float lineLength = 1.5f;

        private struct Voice
        {
            public uint playingId;
            public float until;
        }

        private static readonly Dictionary<GameObject, Voice> voices = new Dictionary<GameObject, Voice>();

        // Stops whatever the object is saying.
        public static void Hush(GameObject owner)
        {
            if (!owner || !voices.TryGetValue(owner, out Voice voice)) return;
            voices.Remove(owner);
            AkSoundEngine.StopPlayingID(voice.playingId, 100, AkCurveInterpolation.AkCurveInterpolation_Linear);
        }

        internal static bool Free(GameObject owner, bool interrupt)
        {
            if (voices.TryGetValue(owner, out Voice voice) && Time.unscaledTime < voice.until)
            {
                if (!interrupt) return false;
                Hush(owner);
            }
            return true;
        }

        internal static void Said(GameObject owner, uint playingId)
        {
            // the destroyed ones go first, so the table never outgrows the living speakers
            List<GameObject> gone = null;
            foreach (GameObject speaker in voices.Keys)
                if (!speaker) (gone = gone ?? new List<GameObject>()).Add(speaker);
            if (gone != null) foreach (GameObject speaker in gone) voices.Remove(speaker);

            voices[owner] = new Voice { playingId = playingId, until = Time.unscaledTime + lineLength };
        }
    }
}
