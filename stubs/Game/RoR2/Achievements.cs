// Stand-in for the game's achievements: the registration attribute, client/server achievement bases, and the manager that installs and grants them.
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2.Achievements;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier;
        public readonly string unlockableRewardIdentifier;
        public readonly string prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
            this.lunarCoinReward = lunarCoinReward;
            this.serverTrackerType = serverTrackerType;
        }
    }

    public class AchievementDef
    {
        public string identifier;
        public string unlockableRewardIdentifier;
        public string prerequisiteAchievementIdentifier;
        public Type type;
        public Type serverTrackerType;
        public string nameToken => "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_NAME";
        public string descriptionToken => "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_DESCRIPTION";
    }

    public static class AchievementManager
    {
        private static List<AchievementDef> defs;
        private static readonly List<BaseAchievement> installed = new List<BaseAchievement>();
        public static IReadOnlyList<AchievementDef> allAchievementDefs { get { Discover(); return defs; } }

        private static void Discover()
        {
            if (defs != null) return;
            defs = new List<AchievementDef>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                {
                    if (t == null || t.IsAbstract || !typeof(BaseAchievement).IsAssignableFrom(t)) continue;
                    var a = t.GetCustomAttribute<RegisterAchievementAttribute>(false);
                    if (a == null) continue;
                    defs.Add(new AchievementDef
                    {
                        identifier = a.identifier, unlockableRewardIdentifier = a.unlockableRewardIdentifier,
                        prerequisiteAchievementIdentifier = a.prerequisiteAchievementIdentifier,
                        type = t, serverTrackerType = a.serverTrackerType,
                    });
                }
            }
        }

        internal static void Rediscover() => defs = null;

        internal static void Install(LocalUser localUser)
        {
            UninstallAll();
            foreach (var def in allAchievementDefs)
            {
                if (localUser.userProfile.HasAchievement(def.identifier)) continue;
                if (!string.IsNullOrEmpty(def.prerequisiteAchievementIdentifier) && !localUser.userProfile.HasAchievement(def.prerequisiteAchievementIdentifier)) continue;
                var a = (BaseAchievement)Activator.CreateInstance(def.type);
                a.achievementDef = def;
                a.localUser = localUser;
                installed.Add(a);
                a.OnInstall();
            }
        }

        internal static void UninstallAll()
        {
            foreach (var a in installed.ToArray()) a.Uninstall();
            installed.Clear();
        }

        internal static void Granted(BaseAchievement a)
        {
            var def = a.achievementDef;
            var profile = a.userProfile;
            if (profile.HasAchievement(def.identifier)) return;
            profile.AddAchievement(def.identifier, false);
            StandIn.Events.Log("achievement", def.identifier + " granted");
            var unlockable = UnlockableCatalog.GetUnlockableDef(def.unlockableRewardIdentifier);
            if (unlockable) profile.GrantUnlockable(unlockable);
            else if (!string.IsNullOrEmpty(def.unlockableRewardIdentifier)) StandIn.Events.Log("error", "achievement " + def.identifier + ": no unlockable named " + def.unlockableRewardIdentifier);
            a.Uninstall();
            installed.Remove(a);
        }
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public AchievementDef achievementDef;
        public LocalUser localUser;
        public UserProfile userProfile => localUser?.userProfile;
        public BodyIndex requiredBodyIndex { get; private set; } = BodyIndex.None;
        public bool meetsBodyRequirement { get; private set; }
        private BaseServerAchievement serverTracker;
        private bool uninstalled;

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;

        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
            localUser.onBodyChanged += HandleBodyChanged;
            HandleBodyChanged();
        }

        public virtual void OnUninstall()
        {
            if (localUser != null) localUser.onBodyChanged -= HandleBodyChanged;
            SetServerTracked(false);
            if (meetsBodyRequirement) { meetsBodyRequirement = false; OnBodyRequirementBroken(); }
        }

        internal void Uninstall()
        {
            if (uninstalled) return;
            uninstalled = true;
            OnUninstall();
        }

        private void HandleBodyChanged()
        {
            if (requiredBodyIndex == BodyIndex.None) return;
            var body = localUser.cachedBody;
            bool meets = body && body.bodyIndex == requiredBodyIndex;
            if (meets == meetsBodyRequirement) return;
            meetsBodyRequirement = meets;
            if (meets) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }

        public virtual void OnBodyRequirementMet() { }
        public virtual void OnBodyRequirementBroken() { }

        /// <summary>
        /// In this stub the server tracker is created and run in the same process, and its Grant
        /// calls straight back into the owner; in the game the server achievement runs on the host
        /// and is requested and reported over the network.
        /// </summary>
        protected void SetServerTracked(bool shouldTrack)
        {
            if (shouldTrack == (serverTracker != null)) return;
            if (shouldTrack)
            {
                if (achievementDef?.serverTrackerType == null) return;
                serverTracker = (BaseServerAchievement)Activator.CreateInstance(achievementDef.serverTrackerType);
                serverTracker.owner = this;
                serverTracker.networkUser = localUser.currentNetworkUser;
                serverTracker.OnInstall();
            }
            else
            {
                var t = serverTracker;
                serverTracker = null;
                t.OnUninstall();
            }
        }

        public void Grant()
        {
            if (uninstalled || achievementDef == null) return;
            AchievementManager.Granted(this);
        }
    }

    public abstract class BaseServerAchievement
    {
        internal BaseAchievement owner;
        public NetworkUser networkUser;
        public AchievementDef achievementDef => owner?.achievementDef;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        protected CharacterBody GetCurrentBody() => networkUser ? networkUser.GetCurrentBody() : null;
        protected void Grant() => owner?.Grant();
    }
}
