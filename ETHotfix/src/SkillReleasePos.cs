namespace ETHotfix
{
    /// <summary>
    /// Where a skill is released when it is not bound to a target (SkillData.GetPosition).
    /// </summary>
    public enum SkillReleasePos
    {
        Target = 0,
        LandMore = 1,
        SiteMore = 2,
    }
}
