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
        /// The theme's table of file Category2, loaded on first use; null when it has none.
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
            if (!m_Categories.TryGetValue(file, out ETModel.ACategory category))
            {
                category = new T();
                category.BeginInit(file);
                category.EndInit();
                m_Categories.Add(file, category);
            }
            return (T)category;
        }
    }
}
