namespace ETModel
{
    /// <summary>
    /// The names of the roles and legions, kept in Redis (COMMON) both ways: guid to name and name
    /// to guid.
    /// </summary>
    public class NameComponent : SingleComponent<NameComponent>
    {
        public const string RoleNames = "name:role";
        public const string RoleGuids = "name:role:guid";
        public const string LegionNames = "name:legion";
        public const string LegionGuids = "name:legion:guid";

        /// <summary>
        /// The counter of the numbers that default names end with.
        /// </summary>
        public const string Values = "name:value";
    }
}
