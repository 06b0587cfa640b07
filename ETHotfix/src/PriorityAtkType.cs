namespace ETHotfix
{
    /// <summary>
    /// Why a unit attacks a target before its nearest enemy.
    /// </summary>
    public enum PriorityAtkType
    {
        None = 0,
        BindTarget = 1,
    }
}
