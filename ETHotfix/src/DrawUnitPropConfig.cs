using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The weight of a unit in the draws, from MinDraw total draws on (DrawType None: every
    /// draw). An Exclude unit is never drawn.
    /// </summary>
    public class DrawUnitPropConfig : IConfig
    {
        public int UnitId { get; protected set; }
        public int Quality { get; protected set; }
        public int Weight { get; protected set; }
        public int MinDraw { get; protected set; }
        public DrawType DrawType { get; protected set; }
        public bool Exclude { get; protected set; }

        public DrawUnitPropConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class DrawUnitPropConfigCategory : ACategory<DrawUnitPropConfig>
    {
        public static DrawUnitPropConfigCategory Instance;

        private HashSet<int> m_Exclude;

        /// <summary>
        /// The draw count at which every unit is unlocked.
        /// </summary>
        public int MaxDrawCount { get; private set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            m_Exclude = new HashSet<int>();
            MaxDrawCount = 0;
            foreach (DrawUnitPropConfig config in dict.Values)
            {
                if (config.Exclude)
                {
                    m_Exclude.Add(config.UnitId);
                }
                MaxDrawCount = System.Math.Max(MaxDrawCount, config.MinDraw);
            }
        }

        /// <summary>
        /// Unit id to weight of the units of the quality unlocked after drawnCount draws.
        /// </summary>
        public Dictionary<int, int> GetDrawWeights(int drawnCount, int quality, DrawType type = DrawType.None)
        {
            var weights = new Dictionary<int, int>();
            foreach (DrawUnitPropConfig config in dict.Values)
            {
                if (config.Quality == quality && config.MinDraw <= drawnCount && (config.DrawType == DrawType.None || config.DrawType == type))
                {
                    weights[config.UnitId] = config.Weight;
                }
            }
            return weights;
        }

        public HashSet<int> GetExclude()
        {
            return m_Exclude;
        }

        public override System.Type ConfigType => typeof(DrawUnitPropConfig);
        public override string ConfigFile => "Draw/DrawUnitPropConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
