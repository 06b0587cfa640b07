/*
 * Gives each element of the merging game a score per level. GetScore returns 0 for any level
 * outside 1 to Scores.Length, or when Scores is missing.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// An element of the stacking game: what merging it scores on each level (Scores[level - 1]).
    /// </summary>
    public class MergeBigWatermelonElementConfig : IConfig
    {
        public int[] Scores { get; protected set; }

        public MergeBigWatermelonElementConfig()
        {
            m_HasBonus = false;
        }

        public int GetScore(int level)
        {
            // Levels start at 1: with Scores {2, 5, 9}, level 2 scores 5, and levels 0 and 4 score
            // 0.
            return this.Scores != null && level >= 1 && level <= this.Scores.Length ? this.Scores[level - 1] : 0;
        }
    }

    [Config]
    public class MergeBigWatermelonElementConfigCategory : ACategory<MergeBigWatermelonElementConfig>
    {
        public static MergeBigWatermelonElementConfigCategory Instance;

        public override System.Type ConfigType => typeof(MergeBigWatermelonElementConfig);
        public override string ConfigFile => "Theme/MergeBigWatermelonElementConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
