using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ETModel;
using Xunit;

// Tests share the process's clocks and singletons, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the tests as the server runs: working directory one level below the root, logs
    /// under a folder of their own.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Root;
        public static readonly string LogRoot;

        static TestEnv()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Server.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            Root = dir;
            Directory.SetCurrentDirectory(Path.Combine(Root, "tests"));
            LogRoot = Path.Combine(Path.GetTempPath(), "etserver-tests-" + Guid.NewGuid().ToString("N"));
            App.Options.LogRoot = LogRoot;
            Log.Init(LogRoot, App.AppType, App.AppId, false);
            new CoroutineLockComponent();
        }

        public static void Init()
        {
        }

        private static bool s_Redis;

        /// <summary>
        /// Connects to the Redis server that .ci/run starts on 127.0.0.1:6379.
        /// </summary>
        public static void UseRedis()
        {
            if (!s_Redis)
            {
                Redis.Connect("127.0.0.1:6379");
                s_Redis = true;
            }
        }

        /// <summary>
        /// Pumps the main loop until the task is done, as the server's main thread does.
        /// </summary>
        public static T Run<T>(ETTask<T> task)
        {
            Pump(() => task.IsCompleted);
            return task.GetResult();
        }

        public static void Run(ETTask task)
        {
            Pump(() => task.IsCompleted);
            task.GetResult();
        }

        internal static void Pump(Func<bool> done)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < deadline)
            {
                EventSystem.Instance.Update();
                Thread.Sleep(1);
            }
        }

        private static ConfigComponent s_Configs;

        /// <summary>
        /// Loads the config tables of Config/ as the start does, once.
        /// </summary>
        public static ConfigComponent LoadConfigs()
        {
            if (s_Configs == null)
            {
                EventSystem.Instance.Add(typeof(App).Assembly);
                EventSystem.Instance.Add(typeof(ETHotfix.ConfigComponentHelper).Assembly);
                ServerResources.Initialize();
                s_Configs = new ConfigComponent();
                ETHotfix.ConfigComponentHelper.Load(s_Configs);
                EventSystem.Instance.Create<ETHotfix.UnitHelper>();
            }
            return s_Configs;
        }

        /// <summary>
        /// What the action writes to a log category.
        /// </summary>
        public static string Capture(string category, Action action)
        {
            int before = ReadLog(category).Length;
            action();
            return ReadLog(category).Substring(before);
        }

        /// <summary>
        /// The tables and DrawHelper with its hero pools, as the start makes them.
        /// </summary>
        public static ETHotfix.DrawHelper Draw()
        {
            LoadConfigs();
            if (ETHotfix.DrawHelper.Instance == null)
            {
                EventSystem.Instance.Create<ETHotfix.DrawHelper>().Awake();
            }
            return ETHotfix.DrawHelper.Instance;
        }

        /// <summary>
        /// The tables and the battle components (map, skill rules, behaviour trees), as the start
        /// makes them.
        /// </summary>
        public static void Battles()
        {
            LoadConfigs();
            if (ETHotfix.BehaviourComponent.Instance == null)
            {
                EventSystem.Instance.Create<ETHotfix.MapComponent>();
                EventSystem.Instance.Create<ETHotfix.SkillHelper>();
                EventSystem.Instance.Create<ETHotfix.BehaviourComponent>();
            }
        }

        /// <summary>
        /// The start's components for players and their gate (sessions, blocks, logins, names,
        /// battles), with Redis.
        /// </summary>
        public static void Gate()
        {
            UseRedis();
            Battles();
            if (App.GameServerConfig == null)
            {
                EventSystem.Instance.Create<ServerConfigComponent>().Reload();
            }
            if (SingleComponent<PlayerComponent>.Instance == null)
            {
                EventSystem.Instance.Create<PlayerComponent>();
            }
            if (SingleComponent<PlayerSessionComponent>.Instance == null)
            {
                EventSystem.Instance.Create<PlayerSessionComponent>();
                EventSystem.Instance.Create<CommandComponent>();
                EventSystem.Instance.Create<ETHotfix.ThemeComponent>();
                EventSystem.Instance.Create<ETHotfix.RedPacketComponent>();
                EventSystem.Instance.Create<LoginComponent>();
                EventSystem.Instance.Create<NameComponent>();
                EventSystem.Instance.Create<BattleRecordComponent>();
                EventSystem.Instance.Create<BattleLogDataComponent>();
            }
            Draw();
        }

        /// <summary>
        /// The start's Castle Peak, cup and daily boss components (with the legions, mail, battle
        /// reports and bullet chats they reach) and the timer component that drives their timers
        /// on the game clock, as the start makes them.
        /// </summary>
        public static void Peak()
        {
            Gate();
            if (TimerComponent.Instance == null)
            {
                EventSystem.Instance.Create<TimerComponent>();
            }
            if (ETHotfix.CastlePeakComponent.Instance == null)
            {
                EventSystem.Instance.Create<LegionComponent>();
                EventSystem.Instance.Create<MailComponent>();
                EventSystem.Instance.Create<ETHotfix.LogRecordComponent>();
                EventSystem.Instance.Create<ETHotfix.BulletChatComponent>();
                EventSystem.Instance.Create<ETHotfix.CupMatchComponent>();
                var castlePeak = EventSystem.Instance.Create<ETHotfix.CastlePeakComponent>();
                Run(ETHotfix.CastlePeakSystem.Init(castlePeak));
                ETHotfix.CastlePeakSystem.Ready(castlePeak);
                EventSystem.Instance.Create<ETHotfix.DailyBossComponent>();
            }
        }

        private static ReplComponent s_Repl;

        /// <summary>
        /// The console as the start runs it: the components the start makes, the web-admin
        /// stand-in on a free port, every provider. Made once.
        /// </summary>
        public static void Console()
        {
            if (s_Repl == null)
            {
                Peak();
                if (SingleComponent<ServerStateComponent>.Instance == null)
                {
                    EventSystem.Instance.Create<ServerStateComponent>();
                }
                EventSystem.Instance.Create<PushNotificationComponent>().PN = new NonePushNotification();
                EventSystem.Instance.Create<ETHotfix.ItemHelper>();
                EventSystem.Instance.Create<ETHotfix.ThroneHelper>();
                Run(ETHotfix.LadderComponentSystem.Init(EventSystem.Instance.Create<LadderComponent>()));
                EventSystem.Instance.Create<ZoneThemeComponent>();
                EventSystem.Instance.Create<ZoneDestinyArenaCupComponent>();
                ETHotfix.ZoneDestinyArenaComponentSystem.StartTimer(EventSystem.Instance.Create<ZoneDestinyArenaComponent>());
                EventSystem.Instance.Create<ZoneLegionCupComponent>();
                EventSystem.Instance.Create<AreaPlayServiceComponent>();
                Run(ETHotfix.ChargeComponentSystem.Load(EventSystem.Instance.Create<ChargeComponent>()));
                EventSystem.Instance.Create<ChatComponent>();
                EventSystem.Instance.Create<ZoneMergeComponent>();
                ETHotfix.WhiteListSystem.Load(EventSystem.Instance.Create<WhiteListComponent>());
                ETHotfix.VersionComponentSystem.Load(EventSystem.Instance.Create<VersionComponent>());
                ETHotfix.GiftCodeComponentSystem.Load(EventSystem.Instance.Create<GiftCodeComponent>());
                EventSystem.Instance.Create<AdminServerComponent>();
                EventSystem.Instance.Create<ManagerServerComponent>();
                int port = FreePort();
                new Stubs.WebAdminService(port).Start();
                App.Config.WebAdmin = $"http://127.0.0.1:{port}";
                s_Repl = new ReplComponent();
                s_Repl.Load(EventSystem.Instance.Assemblies);
            }
        }

        /// <summary>
        /// A line typed at the server's console; what it prints.
        /// </summary>
        public static string Gm(string line)
        {
            Console();
            var output = new StringWriter();
            Run(s_Repl.Execute(new AReplCommandProvider.ExecutionContext(output), line));
            return output.ToString().Trim();
        }

        /// <summary>
        /// Pumps the main loop for a while, so queued work and due timers run.
        /// </summary>
        public static void Pump(int ms = 50)
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            Pump(() => DateTime.UtcNow >= until);
        }

        /// <summary>
        /// A request to the gate as a client sends it; the reply as the client reads it.
        /// </summary>
        public static DData Post(string path, DData body)
        {
            return Serializer.JsonText.Deserialize<DData>(Run(ETHotfix.GateComponentSystem.Handle(path, Serializer.JsonText.Serialize(body))));
        }

        /// <summary>
        /// Logs in a new account of a name that no other run has used; its session token.
        /// </summary>
        public static string Login(string prefix = "t")
        {
            Gate();
            DData reply = Post("/login", new DData("account", prefix + Guid.NewGuid().ToString("N"), "password", "pw"));
            return reply.QueryString("session");
        }

        public static DData Cmd(string session, string cmd, DData args = null)
        {
            return Post("/cmd", new DData("session", session, "cmd", cmd, "args", args ?? new DData()));
        }

        public static Role RoleOf(string session)
        {
            return SingleComponent<PlayerSessionComponent>.Instance.Get(session).Player.Role;
        }

        /// <summary>
        /// Moves the game clock so that its now is the given time (yyyy-MM-dd HH:mm:ss).
        /// </summary>
        public static void SetGameNow(string time)
        {
            DateMgr.Game.Offset = 0;
            DateMgr.Game.Offset = DateMgr.Game.GetTime(time) - DateMgr.Game.Now;
        }

        /// <summary>
        /// Moves the game clock to the time and lets the timers due by then run.
        /// </summary>
        public static void MoveTo(string now)
        {
            SetGameNow(now);
            Pump();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < deadline)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// The lines of today's file of a log category.
        /// </summary>
        public static string ReadLog(string category)
        {
            Log.Flush();
            string dir = Path.Combine(LogRoot, category);
            if (!Directory.Exists(dir))
            {
                return "";
            }
            string text = "";
            foreach (string file in Directory.GetFiles(dir, $"{category}-{App.AppType}-{App.AppId:D4}-*.log"))
            {
                using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                text += new StreamReader(stream).ReadToEnd();
            }
            return text;
        }
    }
}
