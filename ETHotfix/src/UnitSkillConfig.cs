using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A skill: the behaviour tree it runs (Behave), when it casts (Kind, CD in seconds,
    /// TriggerType), its damage ratio (SkillDamage of its releases), whether it aims at the enemy's
    /// side, and what NPSummon reads in config mode (SummonId/Num/Upper, and the summon ratios in
    /// Other). Levels of one skill share a MainID.
    /// </summary>
    public class UnitSkillConfig : IConfig
    {
        public int MainID { get; protected set; }
        public string Name { get; protected set; }
        public string Behave { get; protected set; }
        public SkillKind Kind { get; protected set; }
        public RefTriggerType TriggerType { get; protected set; }
        public Fix64 CD { get; protected set; }
        public Fix64 Damage { get; protected set; }
        public bool IsEnemy { get; protected set; }
        public int SummonId { get; protected set; }
        public int SummonNum { get; protected set; }
        public int SummonUpper { get; protected set; }
        public DData Other { get; protected set; } = new DData();

        public UnitSkillConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class UnitSkillConfigCategory : ACategory<UnitSkillConfig>
    {
        public static UnitSkillConfigCategory Instance;

        public override string ConfigFile => "UnitSkillConfig";

        public UnitSkillConfig GetSkill(int id)
        {
            return this.Get(id);
        }

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
