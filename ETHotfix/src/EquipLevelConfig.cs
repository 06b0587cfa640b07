/*
 * Holds the equip level cost rows and, after loading, indexes them by (Pos, Level), so GetConfig
 * finds the cost of one level step in a single lookup. Instance exposes the category after
 * EndInit.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// What raising an equip of a slot (Pos) from a level to the next costs.
    /// </summary>
    public class EquipLevelConfig : IConfig
    {
        public EquipType Pos { get; protected set; }
        public int Level { get; protected set; }
        public int CostItem { get; protected set; }
        public int CostNum { get; protected set; }

        public EquipLevelConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class EquipLevelConfigCategory : ACategory<EquipLevelConfig>
    {
        public static EquipLevelConfigCategory Instance;

        private Dictionary<(EquipType, int), EquipLevelConfig> m_Levels;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_Levels = new Dictionary<(EquipType, int), EquipLevelConfig>();
            foreach (EquipLevelConfig config in dict.Values)
            {
                // Indexer assignment means a repeated Pos and Level pair keeps the later row
                // rather than throwing.
                m_Levels[(config.Pos, config.Level)] = config;
            }
        }

        public EquipLevelConfig GetConfig(EquipType pos, int level)
        {
            return m_Levels.GetValue((pos, level));
        }

        public override string ConfigFile => "EquipLevelConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
