// Stand-in for the game's application/run/stage lifecycle, difficulties, game endings and users (single local player).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class RoR2Application
    {
        public static event Action onLoad;
        public static event Action onUpdate;
        public static event Action onFixedUpdate;
        private static bool hooked;

        internal static void RaiseLoad()
        {
            onLoad?.Invoke();
            if (hooked) return;
            hooked = true;
            // Both events fire together on each simulated step, with fixed update first. In the
            // game they follow Unity's separate Update and FixedUpdate loops.
            StandIn.World.OnStep += () => { onFixedUpdate?.Invoke(); onUpdate?.Invoke(); };
        }
    }

    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard, Count }

    public class DifficultyDef
    {
        public float scalingValue;
        public string nameToken;
        public DifficultyDef(float scalingValue, string nameToken)
        {
            this.scalingValue = scalingValue;
            this.nameToken = nameToken;
        }
    }

    public static class DifficultyCatalog
    {
        private static readonly List<DifficultyDef> defs = new List<DifficultyDef>
        {
            new DifficultyDef(1f, "DIFFICULTY_EASY_NAME"),
            new DifficultyDef(2f, "DIFFICULTY_NORMAL_NAME"),
            new DifficultyDef(3f, "DIFFICULTY_HARD_NAME"),
        };
        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex) => (int)difficultyIndex >= 0 && (int)difficultyIndex < defs.Count ? defs[(int)difficultyIndex] : null;
        internal static DifficultyIndex FindOrAdd(float coefficient)
        {
            for (int i = 0; i < defs.Count; i++) if (Mathf.Approximately(defs[i].scalingValue, coefficient)) return (DifficultyIndex)i;
            defs.Add(new DifficultyDef(coefficient, "DIFFICULTY_CUSTOM_NAME"));
            return (DifficultyIndex)(defs.Count - 1);
        }
    }

    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
        public string cachedName;
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run, RunReport> onClientGameOverGlobal;

        public DifficultyIndex selectedDifficulty;
        public float difficultyCoefficient = 1f;
        public float compensatedDifficultyCoefficient => difficultyCoefficient;
        public int stageClearCount;
        public bool isGameOverServer { get; private set; }

        private void Awake() { instance = this; }
        private void OnDestroy() { if (instance == this) instance = null; }

        internal void Begin() => onRunStartGlobal?.Invoke(this);

        public void BeginGameOver(GameEndingDef gameEndingDef)
        {
            if (isGameOverServer) return;
            isGameOverServer = true;
            var report = new RunReport { gameEnding = gameEndingDef };
            StandIn.Events.Log("run", "game over: " + (gameEndingDef ? gameEndingDef.name : "?") + (gameEndingDef && gameEndingDef.isWin ? " (won)" : " (lost)"));
            onClientGameOverGlobal?.Invoke(this, report);
        }
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }
        public static event Action<Stage> onServerStageBegin;
        public static event Action<Stage> onServerStageComplete;

        private void Awake() { instance = this; }
        private void OnDestroy() { if (instance == this) instance = null; }
        internal void Complete() => onServerStageComplete?.Invoke(this);
        internal void Begin() => onServerStageBegin?.Invoke(this);
    }

    public class UserProfile
    {
        public readonly List<string> achievementsList = new List<string>();
        public readonly List<UnlockableDef> unlockables = new List<UnlockableDef>();
        public bool HasAchievement(string achievementName) => achievementsList.Contains(achievementName);
        public void AddAchievement(string achievementName, bool isExternal) { if (!HasAchievement(achievementName)) achievementsList.Add(achievementName); }
        public bool HasUnlockable(UnlockableDef unlockableDef) => !unlockableDef || unlockables.Contains(unlockableDef);
        public void GrantUnlockable(UnlockableDef unlockableDef)
        {
            if (!unlockableDef || unlockables.Contains(unlockableDef)) return;
            unlockables.Add(unlockableDef);
            StandIn.Events.Log("unlock", unlockableDef.cachedName);
        }
    }

    public class NetworkUser : MonoBehaviour
    {
        public LocalUser localUser;
        public CharacterMaster master;
        public bool isLocalPlayer => localUser != null;
        public CharacterBody GetCurrentBody() => master ? master.GetBody() : null;
    }

    public class LocalUser
    {
        public UserProfile userProfile = new UserProfile();
        public NetworkUser currentNetworkUser;
        public CharacterBody cachedBody { get; private set; }
        public event Action onBodyChanged;

        internal void SetBody(CharacterBody body)
        {
            if (ReferenceEquals(cachedBody, body)) return;
            cachedBody = body;
            onBodyChanged?.Invoke();
        }
    }

    public static class LocalUserManager
    {
        private static readonly LocalUser first = new LocalUser();
        /// <summary>
        /// This always returns the same single user, where the game's manager gives null when no
        /// local user is signed in.
        /// </summary>
        public static LocalUser GetFirstLocalUser() => first;
    }
}
