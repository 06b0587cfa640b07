namespace ETHotfix
{
    /// <summary>
    /// What a chip (ItemType.Piece) composes into: its ChildType.
    /// </summary>
    public enum PieceType
    {
        Unit = 1,
        Equip = 2,
        Throne = 3,
    }
}
