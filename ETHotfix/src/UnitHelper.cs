namespace ETHotfix
{
    public class UnitHelper : ETModel.SingleComponent<UnitHelper>
    {
        /// <summary>
        /// The unit's display name, or its id when it has no config.
        /// </summary>
        public string GetUnitTopName(int unitId)
        {
            return UnitConfigCategory.Instance.Get(unitId)?.Name ?? unitId.ToString();
        }
    }
}
