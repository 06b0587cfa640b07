using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The texts the server writes itself (Config/Localize.txt: rows {Key, Text}), by key.
    /// </summary>
    public static class ServerResources
    {
        private static Dictionary<string, string> s_Texts = new Dictionary<string, string>();

        /// <summary>
        /// Reads the texts again.
        /// </summary>
        public static void Initialize()
        {
            var texts = new Dictionary<string, string>();
            foreach (DData row in ConfigHelper.ReadRows("Localize"))
            {
                texts[row.QueryString("Key")] = row.QueryString("Text");
            }
            s_Texts = texts;
        }

        /// <summary>
        /// The text of the key, or the key itself when there is none.
        /// </summary>
        public static string Get(string key)
        {
            return s_Texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
