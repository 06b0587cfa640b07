using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The battle reports kept for each role, by report type (LogRecordType), in Redis: the
    /// newest MaxRecords of a type under "&lt;guid&gt;:m:&lt;type&gt;", numbered by the role's
    /// "&lt;guid&gt;:m:ver".
    /// </summary>
    public class LogRecordComponent : SingleComponent<LogRecordComponent>
    {
        public const int MaxRecords = 20;
    }
}
