namespace ETHotfix
{
    /// <summary>
    /// A unit's race. Demigod and Darkin are the light and dark races; Dimming stands for both of
    /// them where an item is shared.
    /// </summary>
    public enum UnitRace
    {
        None = 0,
        Human = 1,
        Demigod = 2,
        Darkin = 3,
        Dimming = 4,
        OtherWorld = 5,
    }
}
