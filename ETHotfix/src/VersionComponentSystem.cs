using ETModel;

namespace ETHotfix
{
    public static class VersionComponentSystem
    {
        /// <summary>
        /// Reads the versions (Config/Version.txt, a JSON object) again.
        /// </summary>
        public static void Load(this VersionComponent self)
        {
            self.Config = Serializer.JsonText.Deserialize<DData>(ConfigHelper.GetText("Version"));
        }
    }
}
