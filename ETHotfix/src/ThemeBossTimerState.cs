namespace ETHotfix
{
    /// <summary>
    /// Timer states of a theme boss stage: the stage in the low four bits, the phase in the high
    /// nibble (0x10 battle, 0x20 settling, 0x40 balance). 0x30 is left to
    /// AnniversaryGameTimerState's assign phase, so the two never meet.
    /// </summary>
    public static class ThemeBossTimerState
    {
        public static int GetBattleState(int stage)
        {
            return stage | 0x10;
        }

        public static int GetSettlingState(int stage)
        {
            return stage | 0x20;
        }

        public static int GetBalanceState(int stage)
        {
            return stage | 0x40;
        }
    }
}
