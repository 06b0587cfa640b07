namespace ETHotfix
{
    /// <summary>
    /// A floor of a camp's formation; FloorOne + n is floor n + 1.
    /// </summary>
    public enum SkillSite
    {
        None = 0,
        FloorOne = 1,
        FloorTwo = 2,
        FloorThree = 3,
    }
}
