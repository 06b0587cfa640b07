namespace ETHotfix
{
    /// <summary>
    /// The error codes that replies carry; each is its own name.
    /// </summary>
    public static class CodeDef
    {
        public const string Data_Error = "Data_Error";
        public const string Server_Error = "Server_Error";
        public const string NotEnough_Diamond = "NotEnough_Diamond";
        public const string NotEnough_Item = "NotEnough_Item";
        public const string Command_Unknown = "Command_Unknown";
        public const string Command_Disabled = "Command_Disabled";
        public const string Command_Unavailable = "Command_Unavailable";
        public const string Account_Exists = "Account_Exists";
        public const string Account_Password_Error = "Account_Password_Error";
        public const string Account_Not_Found = "Account_Not_Found";
        public const string Session_Invalid = "Session_Invalid";
        public const string Session_Kicked = "Session_Kicked";
    }
}
