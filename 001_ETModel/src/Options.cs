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
    }
}
