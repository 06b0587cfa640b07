namespace ETHotfix
{
    /// <summary>
    /// Where a unit stands in its formation: the floor its height is on, and its column.
    /// </summary>
    public class BattleUnitData
    {
        public int RealFloor;
        public int Column;
    }
}
