namespace ETHotfix
{
    /// <summary>
    /// What a unit in battle is doing; the order matters (Idle and Run are the plain states).
    /// </summary>
    public enum UnitState
    {
        Idle = 0,
        Run = 1,
        Attack = 2,
        Skill = 3,
        Die = 4,
    }
}
