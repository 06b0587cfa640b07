/*
 * Defines the error codes a reply can carry, and two extension methods on DData that read a
 * reply's error entry under ResponseUtil.ErrKey. A reply succeeds when it exists and has no such
 * entry, and its error code is the string stored there.
 */
namespace ETModel
{
    /// <summary>
    /// Error codes of the replies.
    /// </summary>
    public static class ErrType
    {
        public const string Data_Error = "Data_Error";
        public const string Battle_Data_Expired = "Battle_Data_Expired";
        public const string Battle_Exists_Mine = "Battle_Exists_Mine";
        public const string Battle_Exists_Other = "Battle_Exists_Other";
        public const string Battle_Load_Enemy_Fail = "Battle_Load_Enemy_Fail";
        public const string CastlePeak_Data_Error = "CastlePeak_Data_Error";
        public const string CastlePeak_No_Time = "CastlePeak_No_Time";
        public const string GodRegion_No_Host = "GodRegion_No_Host";
        public const string GodRegion_No_HostReward = "GodRegion_No_HostReward";
        public const string GodRegion_No_Join = "GodRegion_No_Join";
        public const string GodRegion_No_Season = "GodRegion_No_Season";
        public const string NotEnough_Diamond = "NotEnough_Diamond";

        /// <summary>
        /// A null reply counts as failed. A reply holding the error key fails whatever value the
        /// key has, so a server must leave the key out entirely for success.
        /// </summary>
        public static bool IsSuccess(this DData response)
        {
            return response != null && !response.ContainsKey(ResponseUtil.ErrKey);
        }

        /// <summary>
        /// The error code of a failed reply.
        /// </summary>
        public static string GetErrorDesc(this DData response)
        {
            // The null-conditional makes a null reply give null instead of throwing.
            return response?.QueryString(ResponseUtil.ErrKey);
        }
    }
}
