using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The web admin's results: {"code": 0[, "data"]} on success, else {"code", "detail"}.
    /// </summary>
    public static class AdminResult
    {
        /// <summary>
        /// A command to a server failed.
        /// </summary>
        public const int Failed = 1008;

        /// <summary>
        /// No such dist, role or task.
        /// </summary>
        public const int NotFound = 2101;

        public static DData Error(int code, object detail = null)
        {
            return new DData("code", code, "detail", detail);
        }

        public static DData Success(object data = null)
        {
            return data == null ? new DData("code", 0) : new DData("code", 0, "data", data);
        }

        public static bool IsSuccess(DData result)
        {
            return result != null && result.QueryInt("code", -1) == 0;
        }
    }
}
