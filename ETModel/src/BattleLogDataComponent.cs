namespace ETModel
{
    /// <summary>
    /// The battle logs: the recent ones in a Redis (USER) hash, every one in the Mongo store's
    /// collection.
    /// </summary>
    public class BattleLogDataComponent : SingleComponent<BattleLogDataComponent>
    {
        public const string RedisKey = "battlelog";

        public Stubs.MongoCollection Collection = Stubs.MongoStore.Instance.GetCollection("battlelog");
    }
}
