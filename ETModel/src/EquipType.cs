namespace ETModel
{
    /// <summary>
    /// The slot an equip is worn in (an equip item's ChildType).
    /// </summary>
    public enum EquipType
    {
        None = 0,
        Weapon = 1,
        Armor = 2,
        Helmet = 3,
        Shoes = 4,
    }
}
