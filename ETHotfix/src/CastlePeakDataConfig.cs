using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A Castle Peak region (Id, 1 to the last, and the god region): its slot count, which is
    /// also its top score.
    /// </summary>
    public class CastlePeakDataConfig : IConfig
    {
        public int MaxNum { get; protected set; }

        public CastlePeakDataConfig()
        {
            m_HasBonus = false;
        }
    }

    /// <summary>
    /// Ranks over the whole ladder: the last region's top score is rank 1, and each region's ranks
    /// follow those of the regions above it; the god region ranks on its own.
    /// </summary>
    [Config]
    public class CastlePeakDataConfigCategory : ACategory<CastlePeakDataConfig>
    {
        public static CastlePeakDataConfigCategory Instance;

        private readonly Dictionary<int, int> offsets = new Dictionary<int, int>();

        public override string ConfigFile => "CastlePeak/CastlePeakDataConfig";

        /// <summary>
        /// The region's top score; 0 for a region that is not configured.
        /// </summary>
        public int GetMaxNum(int region)
        {
            return this.Get(region)?.MaxNum ?? 0;
        }

        public int GetRankByScore(int region, int score)
        {
            return this.offsets.GetValueOrDefault(region) + this.GetMaxNum(region) - score + 1;
        }

        /// <summary>
        /// The score of a rank in the region; 0 when the rank is not in it.
        /// </summary>
        public int GetScoreByRank(int region, int rank)
        {
            int score = this.GetMaxNum(region) - (rank - this.offsets.GetValueOrDefault(region)) + 1;
            return score >= 1 && score <= this.GetMaxNum(region) ? score : 0;
        }

        public override void EndInit()
        {
            base.EndInit();
            this.offsets.Clear();
            int above = 0;
            for (int region = CastlePeakRegion.Last; region >= CastlePeakRegion.First; region--)
            {
                this.offsets[region] = above;
                above += this.GetMaxNum(region);
            }
            Instance = this;
        }
    }
}
