namespace ETHotfix
{
    public enum ItemType
    {
        None = 0,
        SoulStone = 1,
        UnitQualityItem = 2,
    }
}
