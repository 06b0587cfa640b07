using System.IO;

namespace ETModel
{
    /// <summary>
    /// Which app this process is and where it writes its files.
    /// </summary>
    public class Options
    {
        public int AppId = 1;
        public AppType AppType = AppType.AllServer;
        public string LogRoot = "../Logs";

        /// <summary>
        /// The path of a log file or folder under the log root; "" is the root.
        /// </summary>
        public string GetLogFile(string name)
        {
            return Path.Combine(this.LogRoot, name);
        }

        /// <summary>
        /// The path of an exported role's file (Role/&lt;key&gt;.json under the log root); its folder
        /// is made.
        /// </summary>
        public string GetRoleFile(string key)
        {
            return MakeFolder(this.GetLogFile(Path.Combine("Role", key + ".json")));
        }

        /// <summary>
        /// The path of a file of made accounts (Account/&lt;name&gt; under the log root); its folder
        /// is made.
        /// </summary>
        public string GetAccountFile(string name)
        {
            return MakeFolder(this.GetLogFile(Path.Combine("Account", name)));
        }

        private static string MakeFolder(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return file;
        }
    }
}
