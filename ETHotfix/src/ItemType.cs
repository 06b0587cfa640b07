namespace ETHotfix
{
    public enum ItemType
    {
        None = 0,
        SoulStone = 1,
        UnitQualityItem = 2,
        /// <summary>
        /// A chip: ComposeNum of them make its ComposeItem; its ChildType is a PieceType.
        /// </summary>
        Piece = 3,
        /// <summary>
        /// An equip; its ChildType is its EquipType.
        /// </summary>
        Equip = 4,
    }
}
