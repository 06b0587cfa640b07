namespace ETModel
{
    /// <summary>
    /// Replies to a client: an error is {"err": code}, anything else is a success.
    /// </summary>
    public static class ResponseUtil
    {
        public const string ErrKey = "err";

        /// <summary>
        /// A plain success, a new one each time so a caller may add to it.
        /// </summary>
        public static DData Success => new DData();

        public static DData CommonError(string code = null)
        {
            return new DData(ErrKey, string.IsNullOrEmpty(code) ? ErrType.Data_Error : code);
        }
    }
}
