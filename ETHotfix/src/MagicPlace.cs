namespace ETHotfix
{
    /// <summary>
    /// The point of a unit that a skill position or effect is bound to.
    /// </summary>
    public enum MagicPlace
    {
        Center = 0,
        Offset = 1,
        Hited = 2,
        Land = 3,
        ObliqueLine2X = 4,
        MapCenter = 5,
        Floor = 6,
        NearFloor = 7,
    }
}
