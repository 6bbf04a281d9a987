using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SasukeRinneganMod.Ogi
{
    // Ogi mastery: levels won in KizunaMod's rival fights. Each level makes his own gauge gains a tenth
    // bigger for the rest of the run. The level rides on a hidden buff so every peer can read it.
    public static class OgiMastery
    {
        private const float perLevel = 0.1f;

        public static BuffDef levelBuff;

        // Kept on the master, so a new body (next stage, revival) carries the levels on.
        private static readonly Dictionary<CharacterMaster, int> levels = new Dictionary<CharacterMaster, int>();

        public static void Init()
        {
            levelBuff = Modules.Content.CreateAndAddBuff("SasukeRinneganOgiMastery", null, Color.white, true, false);
            levelBuff.isHidden = true;
        }

        public static void AddHooks()
        {
            Run.onRunStartGlobal += run => levels.Clear();
            CharacterBody.onBodyStartGlobal += Carry;
        }

        // Handed to KizunaRivals.RegisterMastery.
        public static void AddLevels(CharacterBody body, int count)
        {
            if (!NetworkServer.active || !body || !body.master || count <= 0 || OgiController.Of(body) == null) return;
            levels.TryGetValue(body.master, out int held);
            levels[body.master] = held + count;
            Carry(body);
        }

        internal static int Level(CharacterBody body)
        {
            return body && levelBuff ? body.GetBuffCount(levelBuff) : 0;
        }

        // How much of a gain counts: 1 with no mastery.
        internal static float Rate(CharacterBody body)
        {
            return 1f + perLevel * Level(body);
        }

        private static void Carry(CharacterBody body)
        {
            if (!NetworkServer.active || !levelBuff || !body || !body.master) return;
            if (levels.TryGetValue(body.master, out int held) && body.GetBuffCount(levelBuff) != held)
                body.SetBuffCount(levelBuff.buffIndex, held);
        }
    }
}
