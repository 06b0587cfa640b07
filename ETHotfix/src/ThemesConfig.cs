using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// One theme (activity). ThemeId is its kind (181 wish shape, 196 throne, 214 wheel);
    /// Category2 and Category3 name the files of its own tables.
    /// </summary>
    public class ThemesConfig : ETModel.IConfig
    {
        public int ThemeId { get; protected set; }
        public string Name { get; protected set; }
        public string Category2 { get; protected set; }
        public string Category3 { get; protected set; }

        /// <summary>
        /// Themes of one GroupId belong together (a hero favour group, a draw and its counter).
        /// </summary>
        public int GroupId { get; protected set; }
        public int RankType { get; protected set; }

        /// <summary>
        /// The hero a hero gacha features.
        /// </summary>
        public int RefConfig { get; protected set; }

        /// <summary>
        /// The theme's items: its own item (draw ticket, income), then a second one given with draws.
        /// </summary>
        public int[] Items { get; protected set; }

        /// <summary>
        /// Score bought: ScoreUnit points (a level of a level pass) for ScorePrice diamonds.
        /// </summary>
        public int ScorePrice { get; protected set; }
        public int ScoreUnit { get; protected set; } = 1;

        /// <summary>
        /// A ranked boss theme runs in stages of StageDays days (0: one stage), each a rank period.
        /// </summary>
        public int StageDays { get; protected set; }

        public ThemesGroup Group => new ThemesGroup(this.GroupId);

        public int[] GetItems()
        {
            return this.Items ?? System.Array.Empty<int>();
        }

        public int GetItem()
        {
            return this.GetItems().Length > 0 ? this.Items[0] : 0;
        }

        public int GetItem2()
        {
            return this.GetItems().Length > 1 ? this.Items[1] : 0;
        }

        /// <summary>
        /// The theme settings of the row (the row itself).
        /// </summary>
        public ThemesConfig Theme => this;

        private readonly Dictionary<string, ETModel.ACategory> m_Categories = new Dictionary<string, ETModel.ACategory>();

        public ThemesConfig()
        {
            m_HasBonus = false;
        }

        /// <summary>
        /// 活动持续天数
        /// </summary>
        public int Duration { get; protected set; }

        /// <summary>
        /// When a role's theme of this row opens (game clock, yyyy-MM-dd HH:mm:ss); a row without
        /// it is opened by its own timer, not at login.
        /// </summary>
        public string StartTime { get; protected set; }

        /// <summary>
        /// Whether a role entering the world at the time gets this theme: from StartTime for
        /// Duration days (0: no end).
        /// </summary>
        public bool IsOpen(long now)
        {
            long start = this.GetStartTime();
            return start > 0 && now >= start && (this.GetEndTime() == 0 || now < this.GetEndTime());
        }

        public long GetStartTime()
        {
            return string.IsNullOrEmpty(this.StartTime) ? 0 : ETModel.DateMgr.Game.GetTime(this.StartTime);
        }

        public long GetEndTime()
        {
            return this.Duration > 0 ? this.GetStartTime() + this.Duration * 86400L : 0;
        }

        /// <summary>
        /// The theme's table of file Category2 read as T, loaded on first use; null when it has none.
        /// </summary>
        public T GetCategory2<T>() where T : ETModel.ACategory, new()
        {
            return GetCategory<T>(Category2);
        }

        public T GetCategory3<T>() where T : ETModel.ACategory, new()
        {
            return GetCategory<T>(Category3);
        }

        private T GetCategory<T>(string file) where T : ETModel.ACategory, new()
        {
            if (string.IsNullOrEmpty(file))
            {
                return null;
            }
            string key = file + "|" + typeof(T).Name;
            if (!m_Categories.TryGetValue(key, out ETModel.ACategory category))
            {
                category = new T();
                category.BeginInit(file);
                category.EndInit();
                m_Categories.Add(key, category);
            }
            return (T)category;
        }
    }
}
