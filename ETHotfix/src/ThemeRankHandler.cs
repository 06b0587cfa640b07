using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The schedule of a ranked theme: it runs in stages of StageDays days from its start (one
    /// stage when 0), each stage a rank period; battles are open while the theme is.
    /// </summary>
    public class ThemeRankHandler
    {
        public readonly ThemesConfig Config;

        public ThemeRankHandler(ThemesConfig config)
        {
            this.Config = config;
        }

        public bool CheckRule()
        {
            return this.Config.IsOpen(DateMgr.Game.Now);
        }

        private long StageLength => this.Config.StageDays > 0 ? this.Config.StageDays * 86400L : long.MaxValue;

        /// <summary>
        /// The stage now, from 1.
        /// </summary>
        public int Stage => (int)System.Math.Max(0, (DateMgr.Game.Now - this.Config.GetStartTime()) / this.StageLength) + 1;

        /// <summary>
        /// The start of the stage now: the rank period its scores go to.
        /// </summary>
        public long RankDate => this.Config.StageDays > 0 ? this.Config.GetStartTime() + (this.Stage - 1) * this.StageLength : this.Config.GetStartTime();
    }
}
