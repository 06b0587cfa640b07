namespace ETHotfix
{
    /// <summary>
    /// How NPSelectedArea keeps targets: only the first (Self, Target), within a circle, or within a line along the caster's lane.
    /// </summary>
    public enum SkillScope
    {
        Self = 0,
        Target = 1,
        Circle = 2,
        Line = 3,
    }
}
