/*
 * Indexes the castle training camp harvest table by its (Service, No) pair after loading, so
 * GetConfig finds a row in one lookup. Instance exposes the category once EndInit has run.
 */
using System.Collections.Generic;

namespace ETHotfix
{
    [ETModel.Config]
    public class CastleTrainCampHarvestConfigCategory : ETModel.ACategory<CastleTrainCampHarvestConfig>
    {
        public static CastleTrainCampHarvestConfigCategory Instance;

        private Dictionary<(int, int), CastleTrainCampHarvestConfig> m_Configs;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            m_Configs = new Dictionary<(int, int), CastleTrainCampHarvestConfig>();
            foreach (var config in dict.Values)
            {
                // Indexer assignment means a later row with the same Service and No replaces the
                // earlier one instead of throwing.
                m_Configs[(config.Service, config.No)] = config;
            }
        }

        /// <summary>
        /// The row of seat no in the service, or null when there is none.
        /// </summary>
        public CastleTrainCampHarvestConfig GetConfig(int service, int no)
        {
            return m_Configs.GetValueOrDefault((service, no));
        }

        public override System.Type ConfigType => typeof(CastleTrainCampHarvestConfig);
        public override string ConfigFile => "CastleTrainCampHarvestConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
