using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// An entry of a charge shop activity (ActivityId): it sells BonusId1, paid with Price of
    /// CostItem.
    /// </summary>
    public class ActivityDailyChargeShopConfig : IConfig
    {
        public int ActivityId { get; protected set; }
        public int BonusId1 { get; protected set; }
        public int CostItem { get; protected set; }
        public int Price { get; protected set; }

        public ActivityDailyChargeShopConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class ActivityDailyChargeShopConfigCategory : ACategory<ActivityDailyChargeShopConfig>
    {
        public static ActivityDailyChargeShopConfigCategory Instance;

        public override string ConfigFile => "ActivityDailyChargeShopConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
