using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// This server's white and black lists (Config/WhiteList.txt): client IPs, accounts, and
    /// accounts that may not chat.
    /// </summary>
    public class WhiteListComponent : SingleComponent<WhiteListComponent>
    {
        public HashSet<string> WhiteIps = new HashSet<string>();
        public HashSet<string> BlackIps = new HashSet<string>();
        public HashSet<string> WhiteUsers = new HashSet<string>();
        public HashSet<string> BlackUsers = new HashSet<string>();
        public HashSet<string> BlackChats = new HashSet<string>();
    }
}
