using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// The types of chat messages: text, and the shares of a hero, an equip or a battle, and a
    /// legion's recruiting.
    /// </summary>
    public static class ChatType
    {
        public const int Text = 0;
        public const int ShareHero = 10;
        public const int ShareEquip = 11;
        public const int ShareBattle = 12;
        public const int LegionRecruit = 13;

        private static readonly int[] s_ShareTypes = { ShareHero, ShareEquip, ShareBattle };

        public static IEnumerable<int> GetShareType()
        {
            return s_ShareTypes;
        }
    }
}
