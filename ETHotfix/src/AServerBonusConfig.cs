/*
 * Exports the config's bonus list into a cached DData array when the base build reports a bonus,
 * and returns that cache after calling Initialize.
 */
namespace ETHotfix
{
    public class AServerBonusConfig : ETModel.IConfig
    {
        protected ETModel.DData[] m_BonusDatas;

        protected override void BuildBonus()
        {
            base.BuildBonus();
            if (m_HasBonus)
            {
                m_BonusDatas = ETModel.BonusInfo.Export(m_BonusList, GetType().Name);
            }
        }
        
        public ETModel.DData[] GetBonusList()
        {
            Initialize();
            return m_BonusDatas;
        }
    }
}
