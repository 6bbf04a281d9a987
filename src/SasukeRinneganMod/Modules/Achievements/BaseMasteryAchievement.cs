using RoR2;
using RoR2.Achievements;

namespace SasukeRinneganMod.Modules.Achievements
{
    // A mastery: beat the game (or obliterate) as the required body on a hard enough difficulty.
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }

        // The difficulty's scaling value to reach: 3 is Monsoon.
        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(RequiredCharacterBody);
        }

        // The run's end is only watched while he plays the required body.
        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onClientGameOverGlobal += OnClientGameOverGlobal;
        }

        public override void OnBodyRequirementBroken()
        {
            Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
            base.OnBodyRequirementBroken();
        }

        private void OnClientGameOverGlobal(Run run, RunReport runReport)
        {
            GameEndingDef ending = runReport.gameEnding;
            if (!ending || !(ending.isWin || ending.cachedName == "ObliterationEnding")) return;

            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            if (difficulty != null && difficulty.scalingValue >= RequiredDifficultyCoefficient)
            {
                Grant();
            }
        }
    }
}
