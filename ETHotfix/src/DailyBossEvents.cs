/*
 * Wires the daily boss component into the framework: Awake forwards to its own Awake, and the
 * Daily event refreshes it only on DailyBoss app servers.
 */
using ETModel;

namespace ETHotfix
{
    [ObjectSystem]
    public class DailyBossComponentAwakeSystem : AwakeSystem<DailyBossComponent>
    {
        public override void Awake(DailyBossComponent self)
        {
            self.Awake();
        }
    }

    [Event("Daily")]
    public class Event_DailyBoss_Day : AEvent
    {
        public override void Run()
        {
            // 跨服BOSS经验宝箱逻辑在跨服BOSS服执行
            if (!AppTypeHelper.Is(App.AppType, AppType.DailyBoss))
                return;

            // 每天刷新
            DailyBossComponent.Instance.OnDailyEvent();
        }
    }
}
