using System;
using System.Linq;
using System.Threading;
using ETModel;

namespace ETServer
{
    /// <summary>
    /// The start: reads the settings, creates the components they name, then runs the main loop
    /// and the console. Run it from a folder one level below the root (003_Server), so ../Config
    /// is the settings folder.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            SynchronizationContext.SetSynchronizationContext(MainThreadSynchronizationContext.Instance);
            AppConfig config = App.Load(args.Length > 0 ? args[0] : "../Config/Server.json");
            Log.Init(App.Options.GetLogFile(""), App.AppType, App.AppId);

            EventSystem.Instance.Add(typeof(App).Assembly);
            EventSystem.Instance.Add(typeof(ETHotfix.ConfigComponentHelper).Assembly);
            EventSystem.Instance.Create<TimerComponent>();
            Redis.Connect(config.Redis);
            EventSystem.Instance.Create<PlayerComponent>();
            ETHotfix.ConfigComponentHelper.Load(EventSystem.Instance.Create<ConfigComponent>());
            var drawHelper = EventSystem.Instance.Create<ETHotfix.DrawHelper>();
            drawHelper.Awake();
            Log.Info($"hero pools built: {drawHelper.Configs.Values.Sum(p => p.Count)} heroes in {drawHelper.Configs.Count} qualities, {drawHelper.RaceConfigs.Count} races");
            EventSystem.Instance.Create<ETHotfix.MapComponent>();
            EventSystem.Instance.Create<ETHotfix.SkillHelper>();
            Log.Info($"behaviour trees loaded: {EventSystem.Instance.Create<ETHotfix.BehaviourComponent>().TreeIds.Count}");

            if (config.CollectorStandIn > 0)
            {
                new Stubs.CollectorReceiver(config.CollectorStandIn).Start();
            }
            if (config.DataPlatform != null)
            {
                EventSystem.Instance.Create<DataPlatformComponent>().DA = new DABatchConsumer(config.DataPlatform.Url, config.DataPlatform.AppId);
            }
            if (config.Hive != null)
            {
                var hive = EventSystem.Instance.Create<HiveDataComponent>();
                hive.HA = new HiveBatchConsumer(config.Hive.AppId, config.Hive.Url);
                hive.ClcsApi = new HiveChatApi(config.HiveChat[0].Url, config.HiveChat[0].AppId, config.HiveChat[0].AppSecret);
                hive.CadsApi = new HiveChatApi(config.HiveChat[1].Url, config.HiveChat[1].AppId, config.HiveChat[1].AppSecret);
            }
            EventSystem.Instance.Create<PushNotificationComponent>().PN = config.PushNotification switch
            {
                "ZK" => new ZKPushNotification(),
                "Hive" => new HivePushNotification(),
                _ => new NonePushNotification(),
            };

            // The role-data helpers, legions, battle records, the ladder and, on a cross-server
            // node, its upkeep components.
            EventSystem.Instance.Create<ETHotfix.ItemHelper>();
            EventSystem.Instance.Create<ETHotfix.ThroneHelper>();
            EventSystem.Instance.Create<ETHotfix.UnitHelper>();
            EventSystem.Instance.Create<LegionComponent>();
            EventSystem.Instance.Create<BattleRecordComponent>();
            ETHotfix.LadderComponentSystem.Init(EventSystem.Instance.Create<LadderComponent>()).Coroutine();
            if (AppTypeHelper.Is(App.AppType, AppType.Zone | AppType.ZoneTools | AppType.Cross))
            {
                EventSystem.Instance.Create<ZoneThemeComponent>();
                EventSystem.Instance.Create<ZoneDestinyArenaCupComponent>();
                ETHotfix.ZoneDestinyArenaComponentSystem.StartTimer(EventSystem.Instance.Create<ZoneDestinyArenaComponent>());
                EventSystem.Instance.Create<ZoneLegionCupComponent>();
                EventSystem.Instance.Create<AreaPlayServiceComponent>();
            }

            EventSystem.Instance.Create<PlayerSessionComponent>();
            EventSystem.Instance.Create<CommandComponent>();
            EventSystem.Instance.Create<ETHotfix.ThemeComponent>();
            EventSystem.Instance.Create<ETHotfix.RedPacketComponent>();
            if ((App.AppType & AppType.Gate) != 0)
            {
                ETHotfix.GateComponentSystem.Start(EventSystem.Instance.Create<GateComponent>(), config.Gate);
            }

            var repl = EventSystem.Instance.Create<ReplComponent>();
            repl.Load(EventSystem.Instance.Assemblies);
            repl.StartConsole(Console.In, Console.Out);

            Log.Info($"server {App.Name} started: AppId={App.AppId} AppType={App.AppType} DistId={App.DistId}");
            while (true)
            {
                Thread.Sleep(1);
                EventSystem.Instance.Update();
            }
        }
    }
}
