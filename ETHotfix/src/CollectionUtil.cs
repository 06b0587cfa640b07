namespace ETHotfix
{
    public class CollectionUtil
    {
        public static readonly CollectionUtil Instance = new CollectionUtil();

        /// <summary>
        /// Whether the race is a light or dark one.
        /// </summary>
        public bool IsDimmingRace(UnitRace race)
        {
            return race == UnitRace.Demigod || race == UnitRace.Darkin;
        }

        public bool IsDimmingRace(int race)
        {
            return this.IsDimmingRace((UnitRace)race);
        }
    }
}
