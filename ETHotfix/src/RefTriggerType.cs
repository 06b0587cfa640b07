namespace ETHotfix
{
    /// <summary>
    /// The moments that start a unit's trigger skills (UnitSkillConfig.TriggerType).
    /// </summary>
    public enum RefTriggerType
    {
        None = 0,
        SummonSkill = 1,
        BeDamaged = 2,
        Kill = 3,
    }
}
