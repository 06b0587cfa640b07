/*
 * Starts one server process on a single thread. The settings come from the first argument or
 * ../Config/Server.json, and the ETModel and ETHotfix assemblies are registered with EventSystem
 * before any component is made. Components are then created in a fixed order, and the optional
 * ones are chosen from the settings and the App.AppType bits. Main cannot await, so Wait and Pump
 * step EventSystem.Update themselves, both during start-up and after the stop. The process ends
 * with exit code 0 once a signal arrives or state.Stopped is set, after CastlePeak unloads and the
 * log is flushed.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ETModel;

namespace ETServer
{
    /// <summary>
    /// The start: reads the settings, creates the components they name, then runs the main loop
    /// and the console. Run it from a folder one level below the root (Server), so ../Config
    /// is the settings folder.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // This is set before any component is created, so every await during start-up captures
            // this context and not the default one.
            SynchronizationContext.SetSynchronizationContext(MainThreadSynchronizationContext.Instance);
            // The path is relative to the working directory. Log.Init runs after this call because
            // it takes its file and ids from App.
            AppConfig config = App.Load(args.Length > 0 ? args[0] : "../Config/Server.json");
            Log.Init(App.Options.GetLogFile(""), App.AppType, App.AppId);

            EventSystem.Instance.Add(typeof(App).Assembly);
            EventSystem.Instance.Add(typeof(ETHotfix.ConfigComponentHelper).Assembly);
            EventSystem.Instance.Create<TimerComponent>();
            EventSystem.Instance.Create<CoroutineLockComponent>();
            // This is kept in a local because the loop's exit test reads state.Stopped and the
            // start ends by setting it to Ready.
            var state = EventSystem.Instance.Create<ServerStateComponent>();
            Redis.Connect(config.Redis);
            EventSystem.Instance.Create<ServerConfigComponent>().Reload();
            EventSystem.Instance.Create<PlayerComponent>();
            ServerResources.Initialize();
            ETHotfix.ConfigComponentHelper.Load(EventSystem.Instance.Create<ConfigComponent>());
            var drawHelper = EventSystem.Instance.Create<ETHotfix.DrawHelper>();
            // Awake is called here by hand, and the log line counts its pools. For example, two
            // qualities holding 10 and 5 heroes log "15 heroes in 2 qualities".
            drawHelper.Awake();
            Log.Info($"hero pools built: {drawHelper.Configs.Values.Sum(p => p.Count)} heroes in {drawHelper.Configs.Count} qualities, {drawHelper.RaceConfigs.Count} races");
            EventSystem.Instance.Create<ETHotfix.MapComponent>();
            EventSystem.Instance.Create<ETHotfix.SkillHelper>();
            Log.Info($"behaviour trees loaded: {EventSystem.Instance.Create<ETHotfix.BehaviourComponent>().TreeIds.Count}");

            if (config.CollectorStandIn > 0)
            {
                new Stubs.CollectorReceiver(config.CollectorStandIn).Start();
            }
            // The DataPlatform and Hive sections are optional, and a null section leaves its
            // component uncreated.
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
            // Only the exact strings "ZK" and "Hive" match, and case matters. Any other value,
            // null included, picks NonePushNotification.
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
            // Coroutine() starts the ladder's Init without the start waiting for it, unlike
            // CastlePeak below, which is waited for.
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
            EventSystem.Instance.Create<MailComponent>();
            EventSystem.Instance.Create<ETHotfix.LogRecordComponent>();
            EventSystem.Instance.Create<ETHotfix.BulletChatComponent>();
            EventSystem.Instance.Create<ETHotfix.CupMatchComponent>();
            // The zone's stand-in settles the cup's rounds and ends its cups on the game clock.
            ETHotfix.Api.Zone.StartCupTimer();
            // The ladder's data is loaded before its timers start (Init, then Ready).
            var castlePeak = EventSystem.Instance.Create<ETHotfix.CastlePeakComponent>();
            // Wait drives EventSystem.Update until Init's task completes. If Init fails, GetResult
            // rethrows its error here and the start stops before Ready is called.
            Wait(ETHotfix.CastlePeakSystem.Init(castlePeak));
            ETHotfix.CastlePeakSystem.Ready(castlePeak);
            if (AppTypeHelper.Is(App.AppType, AppType.DailyBoss))
            {
                EventSystem.Instance.Create<ETHotfix.DailyBossComponent>();
            }
            // Gate and Manager are single bits of App.AppType, so a process whose type carries
            // both runs both sets of components.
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

            // Ready is set only after every component and the console exist. Coroutine() does not
            // wait for the change to finish, and Pump's updates complete it.
            ETHotfix.ServerStateComponentSystem.SetState(state, ServerState.Ready).Coroutine();
            Log.Info($"server {App.Name} started: AppId={App.AppId} AppType={App.AppType} DistId={App.DistId}");
            // Ctrl+C or a stop signal ends the loop, so the start's components unload in it.
            bool stopping = false;
            // Setting Cancel stops the runtime's default ending of the process on the signal.
            // Control then stays in Pump, which sees stopping on its next pass and falls through
            // to the shutdown below.
            Action<PosixSignalContext> stop = context =>
            {
                context.Cancel = true;
                stopping = true;
            };
            // The using declarations keep both registrations alive for the rest of Main. Disposing
            // them would give the signals back their default handling.
            using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, stop);
            using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop);
            // The loop ends on a signal or when state.Stopped is set elsewhere.
            Pump(() => stopping || state.Stopped);

            Log.Info($"server {App.Name} stopping");
            // Only CastlePeak is unloaded explicitly. Wait pumps again because the main loop has
            // already returned.
            Wait(ETHotfix.CastlePeakSystem.Unload(castlePeak));
            // The flush runs before Environment.Exit(0), which ends the process without returning
            // from Main.
            Log.Flush();
            Environment.Exit(0);
        }

        /// <summary>
        /// Pumps the main loop until the task is done (for the start and the stop, outside it).
        /// </summary>
        private static void Wait(ETTask task)
        {
            // A task that is already complete returns at once, because Pump checks before each
            // pass.
            Pump(() => task.IsCompleted);
            // GetResult returns normally or rethrows the task's error to the caller.
            task.GetResult();
        }

        /// <summary>
        /// The main loop: runs queued work and due timers until it is done.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            // done is checked before each pass, so a condition that is already true runs no
            // Update. Each pass sleeps 1 ms first, which caps the loop at about a thousand updates
            // a second and keeps it from spinning a core.
            while (!done())
            {
                Thread.Sleep(1);
                EventSystem.Instance.Update();
            }
        }
    }
}
