using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Error codes of the replies.
    /// </summary>
    public static class ErrType
    {
        public const string Data_Error = "Data_Error";
        public const string Battle_Data_Expired = "Battle_Data_Expired";

        public static bool IsSuccess(this DData response)
        {
            return response != null && !response.ContainsKey(ResponseUtil.ErrKey);
        }

        /// <summary>
        /// The error code of a failed reply.
        /// </summary>
        public static string GetErrorDesc(this DData response)
        {
            return response?.QueryString(ResponseUtil.ErrKey);
        }
    }
}
