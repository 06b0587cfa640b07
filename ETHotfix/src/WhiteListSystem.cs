/*
 * Keeps a WhiteListComponent's IP, user and chat lists in step with the WhiteList config text and
 * reports them back. Load replaces all five sets from the parsed JSON, and Read turns each array
 * into a set of strings. The getters hand the sets out sorted in ordinal order, either as DData
 * arrays or as comma-joined text, so the same contents always produce the same output.
 */
using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    public static class WhiteListSystem
    {
        /// <summary>
        /// Reads the lists (Config/WhiteList.txt: {WhiteIps, BlackIps, WhiteUsers, BlackUsers,
        /// BlackChats}, arrays of texts) again.
        /// </summary>
        public static void Load(this WhiteListComponent self)
        {
            DData lists = Serializer.JsonText.Deserialize<DData>(ConfigHelper.GetText("WhiteList"));
            self.WhiteIps = Read(lists, "WhiteIps");
            self.BlackIps = Read(lists, "BlackIps");
            self.WhiteUsers = Read(lists, "WhiteUsers");
            self.BlackUsers = Read(lists, "BlackUsers");
            self.BlackChats = Read(lists, "BlackChats");
        }

        private static HashSet<string> Read(DData lists, string key)
        {
            // A key that is missing, or whose value is not an object[], yields an empty set. Each
            // element is stored by its ToString text, and repeated entries collapse into one.
            return new HashSet<string>((lists.Query(key) as object[] ?? new object[0]).Select(v => v.ToString()));
        }

        public static DData GetDetail(this WhiteListComponent self)
        {
            return new DData("WhiteIps", Sorted(self.WhiteIps), "BlackIps", Sorted(self.BlackIps), "WhiteUsers", Sorted(self.WhiteUsers),
                "BlackUsers", Sorted(self.BlackUsers), "BlackChats", Sorted(self.BlackChats));
        }

        private static string[] Sorted(HashSet<string> list)
        {
            return list.OrderBy(v => v, System.StringComparer.Ordinal).ToArray();
        }

        public static string GetWhiteIps(this WhiteListComponent self) => string.Join(",", Sorted(self.WhiteIps));

        public static string GetBlackIps(this WhiteListComponent self) => string.Join(",", Sorted(self.BlackIps));

        public static string GetWhiteUsers(this WhiteListComponent self) => string.Join(",", Sorted(self.WhiteUsers));

        public static string GetBlackUsers(this WhiteListComponent self) => string.Join(",", Sorted(self.BlackUsers));

        public static string GetBlackChats(this WhiteListComponent self) => string.Join(",", Sorted(self.BlackChats));
    }
}
