namespace ETHotfix
{
    /// <summary>
    /// What was done to an equip, for its analytics event.
    /// </summary>
    public enum EquipOpType
    {
        /// <summary>
        /// Decomposed on its own.
        /// </summary>
        Alone = 1,
    }
}
