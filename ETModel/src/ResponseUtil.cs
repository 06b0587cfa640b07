namespace ETModel
{
    /// <summary>
    /// Replies to a client: an error is {"err": code}, anything else is a success.
    /// </summary>
    public static class ResponseUtil
    {
        public const string ErrKey = "err";

        /// <summary>
        /// A success reply with nothing more (a new one each time, for the caller may add to it).
        /// </summary>
        public static DData Success => new DData();

        public static async ETTask<DData> SuccessTask()
        {
            await ETTask.CompletedTask;
            return Success;
        }

        public static DData CommonError(string code = null)
        {
            return new DData(ErrKey, string.IsNullOrEmpty(code) ? ErrType.Data_Error : code);
        }
    }
}
