namespace ETHotfix
{
    /// <summary>
    /// Ids of one battle's units and releases, counted from 1 so a replay gives the same ids.
    /// </summary>
    public class BattleIdGenerater
    {
        private long last;

        public long Get()
        {
            return ++this.last;
        }
    }
}
