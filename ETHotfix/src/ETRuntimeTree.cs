using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A skill's behaviour tree running for one release: its caster, skill, battlefield, its own
    /// data (DData) and the main tree's (MainData, the same for a tree that no release started),
    /// and the skill's target group.
    /// </summary>
    public class ETRuntimeTree : NPBehave.RuntimeTree
    {
        public SubUnit SubUnit;
        public UnitSkillConfig SkillConfig;
        public BaseBattleField BattleField;
        public long ReleaseId;
        public DData DData = new DData();
        public DData MainData;
        public LongArray Targets;

        public ETRuntimeTree()
        {
            this.MainData = this.DData;
        }

        public void SetPosition(Fix3 pos)
        {
            this.DData.Set(ImpactDataKey.Position, pos);
        }
    }
}
