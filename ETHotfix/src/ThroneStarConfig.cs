/*
 * Holds the chip counts a throne needs for each quality and star. OnInitialized flattens the
 * loaded rows into m_Chips, keyed by (Quality, Star), and both lookups read from that map.
 * GetComposeNum is simply the star-0 case.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The chips a throne of a quality takes to reach a star (ChipNum); star 0 is the chips that
    /// compose (activate) it.
    /// </summary>
    public class ThroneStarConfig : IConfig
    {
        public int Quality { get; protected set; }
        public int Star { get; protected set; }
        public int ChipNum { get; protected set; }

        public ThroneStarConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class ThroneStarConfigCategory : ACategory<ThroneStarConfig>
    {
        public static ThroneStarConfigCategory Instance;

        /// <summary>
        /// Maps (Quality, Star) to ChipNum. A later row with the same pair replaces the earlier
        /// one.
        /// </summary>
        private Dictionary<(int, int), int> m_Chips;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_Chips = new Dictionary<(int, int), int>();
            foreach (ThroneStarConfig config in dict.Values)
            {
                m_Chips[(config.Quality, config.Star)] = config.ChipNum;
            }
        }

        public int GetStarChipNum(int quality, int star)
        {
            return m_Chips.GetValue((quality, star));
        }

        public int GetComposeNum(int quality)
        {
            // Star 0 holds the composing cost, so for quality 3 this reads m_Chips[(3, 0)] through
            // GetStarChipNum.
            return GetStarChipNum(quality, 0);
        }

        public override string ConfigFile => "ThroneStarConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
