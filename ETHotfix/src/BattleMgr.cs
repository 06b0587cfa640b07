namespace ETHotfix
{
    public static class BattleMgr
    {
        /// <summary>
        /// The version of the battle rules; a battle is checked under the version it was fought in.
        /// </summary>
        public const int FVersion = 1;
    }
}
