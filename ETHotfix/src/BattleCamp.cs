namespace ETHotfix
{
    /// <summary>
    /// The two sides of a battle: the player's on the left facing right, the enemy's on the right.
    /// </summary>
    public enum BattleCamp
    {
        Player = 0,
        Enemy = 1,
    }
}
