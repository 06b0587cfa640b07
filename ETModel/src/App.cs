using System.IO;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// This server process: who it is and the settings it started with.
    /// </summary>
    public static class App
    {
        public static AppConfig Config { get; private set; } = new AppConfig();

        public static Options Options => Config.Options;
        public static string Name => Config.Name;
        public static int AppId => Config.Options.AppId;
        public static int DistId => Config.DistId;
        public static AppType AppType => Config.Options.AppType;
        public static GameServerConfig GameServerConfig => Config.GameServer;

        /// <summary>
        /// The server's opening time, unix seconds.
        /// </summary>
        public static int OpenTime => DateMgr.Local.GetTime(Config.OpenTime);

        /// <summary>
        /// A text the client localizes: its key, then its arguments, joined by '|'.
        /// </summary>
        public static string JoinLocalize(string key, params object[] args)
        {
            return args.Length == 0 ? key : key + "|" + string.Join("|", args);
        }

        /// <summary>
        /// Reads the settings file (JSON); relative paths in it are relative to the working
        /// directory.
        /// </summary>
        public static AppConfig Load(string path)
        {
            Config = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(path));
            return Config;
        }
    }
}
