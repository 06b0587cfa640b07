/*
 * Reads config text files from a folder relative to the working directory and turns table files
 * into DData rows. A table file may be one JSON array or one JSON object per line.
 */
using System.Collections.Generic;
using System.IO;

namespace ETModel
{
    public static class ConfigHelper
    {
        /// <summary>
        /// The config folder; the server runs one level below the root.
        /// </summary>
        public static string ConfigRoot = "../Config";

        public static string GetText(string key)
        {
            return File.ReadAllText(Path.Combine(ConfigRoot, key + ".txt"));
        }

        public static List<DData> ReadRows(string key)
        {
            string text = GetText(key).Trim();
            // A leading bracket means the whole file is one JSON array. Otherwise each non-blank
            // line is parsed as its own object, so an empty file gives an empty list.
            if (text.StartsWith("["))
            {
                return new List<DData>(Serializer.JsonText.ToArray<DData>(text));
            }
            var rows = new List<DData>();
            foreach (string line in text.Split('\n'))
            {
                if (line.Trim().Length > 0)
                {
                    rows.Add(Serializer.JsonText.Deserialize<DData>(line));
                }
            }
            return rows;
        }
    }
}
