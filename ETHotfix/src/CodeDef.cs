/*
 * Defines the reply error codes as string constants so that every sender and receiver shares one
 * spelling. Each value is the same text as its constant name, so a code can be compared or logged
 * directly as a string. Codes are grouped loosely by feature: general, command, account and
 * session, activity, theme and battle.
 */
namespace ETHotfix
{
    /// <summary>
    /// The error codes that replies carry; each is its own name.
    /// </summary>
    public static class CodeDef
    {
        /// <summary>
        /// These are the general failures, ahead of the command, account, activity and battle
        /// groups.
        /// </summary>
        public const string Data_Error = "Data_Error";
        public const string Server_Error = "Server_Error";
        public const string NotEnough_Diamond = "NotEnough_Diamond";
        public const string NotEnough_Item = "NotEnough_Item";
        /// <summary>
        /// These three cover a command that is not recognized, one that is turned off, and one that
        /// cannot be used at the moment.
        /// </summary>
        public const string Command_Unknown = "Command_Unknown";
        public const string Command_Disabled = "Command_Disabled";
        public const string Command_Unavailable = "Command_Unavailable";
        /// <summary>
        /// The account codes are followed by Session_Invalid; Session_Kicked sits at the end of the
        /// list.
        /// </summary>
        public const string Account_Exists = "Account_Exists";
        public const string Account_Password_Error = "Account_Password_Error";
        public const string Account_Not_Found = "Account_Not_Found";
        public const string Session_Invalid = "Session_Invalid";
        /// <summary>
        /// The activity codes cover state such as over, already rewarded, locked, no product or
        /// times left, unfinished, out of time, purchased and sold out.
        /// </summary>
        public const string Activity_Over = "Activity_Over";
        public const string Activity_Bonused = "Activity_Bonused";
        public const string Activity_AllBonused = "Activity_AllBonused";
        public const string Activity_Locked = "Activity_Locked";
        public const string Activity_NoProduct = "Activity_NoProduct";
        public const string Activity_NoTimes = "Activity_NoTimes";
        public const string Activity_NotFinish = "Activity_NotFinish";
        public const string Activity_OutTime = "Activity_OutTime";
        public const string Activity_Purchased = "Activity_Purchased";
        public const string Activity_Shopout = "Activity_Shopout";
        public const string Daily_Boss_Challenged = "Daily_Boss_Challenged";
        public const string Theme_AnniversaaryBoss_Empty = "Theme_AnniversaaryBoss_Empty";
        public const string Theme_AnniversaryGame_CantSweep = "Theme_AnniversaryGame_CantSweep";
        public const string Theme_AnniversaryGame_NoCamp = "Theme_AnniversaryGame_NoCamp";
        /// <summary>
        /// The battle codes are Battle_NotMatch and BattleRecord_NotFound.
        /// </summary>
        public const string Battle_NotMatch = "Battle_NotMatch";
        public const string BattleRecord_NotFound = "BattleRecord_NotFound";
        public const string Session_Kicked = "Session_Kicked";
    }
}
