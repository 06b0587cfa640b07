using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Hands out the targets a skill's release has chosen.
    /// </summary>
    public class SkillDeployer
    {
        private readonly SkillData skill;

        public SkillDeployer(SkillData skill)
        {
            this.skill = skill;
        }

        /// <summary>
        /// A copy of the release's target group, for the caller to dispose; null when it has none.
        /// </summary>
        public LongArray GetSelectTargets(long releaseID)
        {
            return this.skill.BattleField.SkillRelease.Get(releaseID)?.Query<ETRuntimeTree>("Tree")?.Targets?.Copy();
        }
    }
}
