/*
 * Holds gift boxes and their item rows as loaded configs. BoxItemConfigCategory groups its rows by
 * BoxId when it is initialized. BoxConfig.GetItems reads that grouping through the category's
 * static Instance, so a box's items can be reached only after that category's EndInit has run. A
 * box with no rows gives an empty list rather than null. Weights, counts and limits are only
 * stored here, and no drawing happens in these types.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A gift box: each open gives Count items picked by weight from its BoxItemConfig rows.
    /// </summary>
    public class BoxConfig : IConfig
    {
        public int Count { get; protected set; }

        public BoxConfig()
        {
            m_HasBonus = false;
        }

        public List<BoxItemConfig> GetItems()
        {
            return BoxItemConfigCategory.Instance.GetItems(Id);
        }
    }

    [Config]
    public class BoxConfigCategory : ACategory<BoxConfig>
    {
        public static BoxConfigCategory Instance;

        public BoxConfig GetConfig(int id)
        {
            return Get(id);
        }

        public override System.Type ConfigType => typeof(BoxConfig);
        public override string ConfigFile => "Draw/BoxConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }

    /// <summary>
    /// An item of a box. One with a RandomLimit is a big prize: once drawn it can't come again for
    /// RandomLimit opens, counted in the role's box record under RandomRecordId.
    /// </summary>
    public class BoxItemConfig : IConfig
    {
        public int BoxId { get; protected set; }
        public int ClassId { get; protected set; }
        public int Amount { get; protected set; }
        public int Weight { get; protected set; }
        public int RandomLimit { get; protected set; }
        public int RandomRecordId { get; protected set; }

        public BoxItemConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class BoxItemConfigCategory : ACategory<BoxItemConfig>
    {
        public static BoxItemConfigCategory Instance;

        private Dictionary<int, List<BoxItemConfig>> m_Boxes;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_Boxes = new Dictionary<int, List<BoxItemConfig>>();
            // Rows are grouped per box in the order dict enumerates them, and a box's list is
            // created when its first row is met.
            foreach (BoxItemConfig config in dict.Values)
            {
                if (!m_Boxes.TryGetValue(config.BoxId, out List<BoxItemConfig> list))
                {
                    m_Boxes.Add(config.BoxId, list = new List<BoxItemConfig>());
                }
                list.Add(config);
            }
        }

        public List<BoxItemConfig> GetItems(int boxId)
        {
            // A box id with no rows gets a new empty list, so callers can iterate the result
            // without a null check.
            return m_Boxes.GetValue(boxId) ?? new List<BoxItemConfig>();
        }

        public override System.Type ConfigType => typeof(BoxItemConfig);
        public override string ConfigFile => "Draw/BoxItemConfig";

        public override void EndInit()
        {
            base.EndInit();
            // Instance stays null until this runs, and BoxConfig.GetItems reaches the rows only
            // through it.
            Instance = this;
        }
    }
}
