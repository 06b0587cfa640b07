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
            EventSystem.Instance.Create<CoroutineLockComponent>();
            var state = EventSystem.Instance.Create<ServerStateComponent>();
            Redis.Connect(config.Redis);
            EventSystem.Instance.Create<ServerConfigComponent>().Reload();
            EventSystem.Instance.Create<PlayerComponent>();
            ServerResources.Initialize();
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
                ETHotfix.HA.InitializeChatApis(hive);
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
            EventSystem.Instance.Create<LoginComponent>();
            ETHotfix.NameComponentSystem.Load(EventSystem.Instance.Create<NameComponent>()).Coroutine();
            ETHotfix.ChargeComponentSystem.Load(EventSystem.Instance.Create<ChargeComponent>()).Coroutine();
            EventSystem.Instance.Create<ChatComponent>();
            EventSystem.Instance.Create<BattleLogDataComponent>();
            EventSystem.Instance.Create<ZoneMergeComponent>();
            ETHotfix.WhiteListSystem.Load(EventSystem.Instance.Create<WhiteListComponent>());
            ETHotfix.VersionComponentSystem.Load(EventSystem.Instance.Create<VersionComponent>());
            if ((App.AppType & AppType.Gate) != 0)
            {
                ETHotfix.GiftCodeComponentSystem.Load(EventSystem.Instance.Create<GiftCodeComponent>());
                ETHotfix.GateComponentSystem.Start(EventSystem.Instance.Create<GateComponent>(), config.Gate);
            }
            if ((App.AppType & AppType.Manager) != 0)
            {
                EventSystem.Instance.Create<AdminServerComponent>();
                EventSystem.Instance.Create<ManagerServerComponent>();
            }
            if (config.WebAdmin != null && new Uri(config.WebAdmin).Host == "127.0.0.1")
            {
                new Stubs.WebAdminService(new Uri(config.WebAdmin).Port).Start();
            }

            var repl = EventSystem.Instance.Create<ReplComponent>();
            repl.Load(EventSystem.Instance.Assemblies);
            repl.StartConsole(Console.In, Console.Out);

            ETHotfix.ServerStateComponentSystem.SetState(state, ServerState.Ready).Coroutine();
            Log.Info($"server {App.Name} started: AppId={App.AppId} AppType={App.AppType} DistId={App.DistId}");
            while (!state.Stopped)
            {
                Thread.Sleep(1);
                EventSystem.Instance.Update();
            }
            Log.Flush();
        }
    }
}
