namespace ETModel
{
    /// <summary>
    /// The kinds of change a reply tells the client about (Role.AddExtraMessage).
    /// </summary>
    public enum ExtraMessageType
    {
        TakeOffEquip = 23,
        RemoveUnit = 24,
        Resonance = 25,
        Maze = 26,
        Castle = 31,
        Cultivate = 32,
    }
}
