namespace ETHotfix
{
    /// <summary>
    /// The kinds of task progress a role keeps: counts and bests that tasks check.
    /// </summary>
    public static class TaskType
    {
        /// <summary>
        /// The levels of the hero equips worn, added up.
        /// </summary>
        public const int EquipUp = 1;

        /// <summary>
        /// The equips held, worn or in the bag.
        /// </summary>
        public const int CreateEquip = 2;

        /// <summary>
        /// The best Castle Peak region reached.
        /// </summary>
        public const int CastlePeak = 101;

        /// <summary>
        /// Castle Peak battles fought.
        /// </summary>
        public const int CastlePeakCount = 102;
    }
}
