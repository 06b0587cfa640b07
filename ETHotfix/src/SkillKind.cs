namespace ETHotfix
{
    /// <summary>
    /// A skill cast on its cooldown, one that never casts by itself, or one that a RefTriggerType starts.
    /// </summary>
    public enum SkillKind
    {
        Normal = 0,
        Passive = 1,
        Trigger = 2,
    }
}
