/*
 * Rebuilds the gift code table from the GiftCode rows, keyed by each row's Code text.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class GiftCodeComponentSystem
    {
        /// <summary>
        /// Reads the gift codes (Config/GiftCode.txt: rows {Code, ...}) again.
        /// </summary>
        public static void Load(this GiftCodeComponent self)
        {
            var codes = new Dictionary<string, DData>();
            foreach (DData row in ConfigHelper.ReadRows("GiftCode"))
            {
                codes[row.QueryString("Code")] = row;
            }
            // The table is built in a new dictionary and assigned at the end, so Codes is never
            // left half-filled. A repeated Code keeps its last row.
            self.Codes = codes;
        }
    }
}
