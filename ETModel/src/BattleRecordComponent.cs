namespace ETModel
{
    /// <summary>
    /// The reports of fought battles, kept in Redis (COMMON) by battle type and group (the
    /// fighting role's id): for each, the latest (t) and the strongest (p) Max records.
    /// </summary>
    public class BattleRecordComponent : SingleComponent<BattleRecordComponent>
    {
        public const int Max = 10;

        public static string GetListKey(int type, long group)
        {
            return $"battlerecord:{type}:{group}";
        }

        public static string GetRecordKey(string id)
        {
            return $"battlerecord:{id}";
        }
    }
}
