namespace ETHotfix
{
    /// <summary>
    /// The kinds of task progress a role keeps (Role.TaskProgs).
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// The levels of the hero equips worn, added up.
        /// </summary>
        EquipUp = 1,

        /// <summary>
        /// The equips held, worn or in the bag.
        /// </summary>
        CreateEquip = 2,
    }
}
