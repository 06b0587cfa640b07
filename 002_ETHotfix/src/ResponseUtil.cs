using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Replies to a client: an error is {"err": code}, anything else is a success.
    /// </summary>
    public static class ResponseUtil
    {
        public const string ErrKey = "err";

        public static DData CommonError(string code = null)
        {
            return new DData(ErrKey, string.IsNullOrEmpty(code) ? ErrType.Data_Error : code);
        }
    }
}
