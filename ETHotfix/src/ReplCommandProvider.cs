/*
 * Exposes server administration commands on a REPL provider, each one a thin wrapper that finds a
 * singleton component via SingleComponent or SingleEntity and hands it to the matching hotfix
 * system. Most commands report back through ExecutionContext.Print, while some return a value or
 * task directly. Commands that need a game server call AssertG first, so on other server types
 * they throw before touching state. Per-player work goes through the RUN and RUN2 helpers: both
 * load the player by guid, and then RUN hands the work to PlayerSystem.Run while RUN2 hands it to
 * PlayerComponent.Dispatch. Lock inspection goes through GetLock, which maps a lock type and
 * numeric key to a coroutine lock queue, or null when none exists.
 */
using System;
using System.IO;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    public partial class ReplCommandProvider : ETModel.AReplCommandProvider
    {
        private const int MaxLogFileCount = 100;
        private const int MaxLogLineCount = 200;
        /// <summary>
        /// 32 * 1024 works out to 32768 bytes.
        /// </summary>
        private const int MaxLogScanBytes = 32 * 1024;
        private const int MaxLogFileFilterLength = 128;
        private const int MaxLogKeywordLength = 256;
        private const int MaxLogSearchMatchCount = 50;
        private const int MaxLogSearchContextLines = 3;
        /// <summary>
        /// 16 * 1024 * 1024 works out to 16777216 bytes.
        /// </summary>
        private const int MaxLogSearchBytes = 16 * 1024 * 1024;
        private const int MaxLogSearchMilliseconds = 3000;
        /// <summary>
        /// 48 * 1024 works out to 49152 bytes.
        /// </summary>
        private const int MaxLogSearchOutputBytes = 48 * 1024;
        private const int MaxLogSearchLineLength = 2048;
        private const int MaxLogSearchFileCount = 1000;
        private const int MergeBigWatermelonThemeConfigId = 3206;

        /// <summary>
        /// Overrides the base provider's Name with the fixed string "gm.".
        /// </summary>
        public override string Name { get { return "gm."; } }

        /// <summary>
        /// Goes through RUN, so it still asserts a game server and loads the player by guid before
        /// running, but the action it runs only prints that SERVERDEBUG is required.
        /// </summary>
        public async ETModel.ETTask DebugHeroAttrPower(ExecutionContext context, string guid, int unitId)
        {
            await RUN(context, guid, role => context.Print("DebugHeroAttrPower requires SERVERDEBUG."), "DebugHeroAttrPower");
        }

        public async ETModel.ETTask MergeZone(ExecutionContext context)
        {
            // The cross server config is read once, so both start and end messages show the same
            // zone id.
            var server = ETModel.App.Config.CrossServer;
            context.Print($"战区 [{server.Id}] 开始执行合并操作");
            // The end message below is printed only after Execute finishes; if it throws, only the
            // start message appears.
            await ETHotfix.ZoneMergeComponentSystem.Execute(ETModel.SingleComponent<ETModel.ZoneMergeComponent>.Instance);
            context.Print($"战区 [{server.Id}] 结束执行合并操作");
        }

        #region 通用指令

        /// <summary>
        /// 重载服务器
        /// </summary>
        public ETModel.ETTask Reload()
        {
            // Returns the state system's task directly rather than awaiting it, so the caller
            // decides whether to wait for the reload.
            return ETHotfix.ServerStateComponentSystem.Reload(ETModel.SingleComponent<ETModel.ServerStateComponent>.Instance);
        }

        /// <summary>
        /// 关闭服务器
        /// </summary>
        public ETModel.ETTask Shutdown()
        {
            return ETHotfix.ServerStateComponentSystem.Shutdown(ETModel.SingleComponent<ETModel.ServerStateComponent>.Instance);
        }

        public async ETModel.ETTask SetState(ExecutionContext context, int state)
        {
            // The printed state is read back with GetState after the await, so it shows what the
            // component reports, which need not match the requested value.
            await ETModel.SingleComponent<ETModel.ServerStateComponent>.Instance.SetState(state);
            context.Print("服务器[" + ETModel.App.Name + "]状态@@" + ETModel.ServerState.GetDesc(ETModel.SingleComponent<ETModel.ServerStateComponent>.Instance.GetState()));
        }

        public void GetState(ExecutionContext context)
        {
            context.Print(ETModel.ServerState.GetDesc(ETModel.SingleComponent<ETModel.ServerStateComponent>.Instance.GetState()));
        }

        public void GetSnapshot(ExecutionContext context)
        {
            var state = ETModel.ServerState.GetDesc(ETModel.SingleComponent<ETModel.ServerStateComponent>.Instance.GetState());
            var nowText = ETModel.DateMgr.Game.GetFormatTime("yyyy-MM-dd HH:mm:ss");
            // Open time is only formatted on game servers; on other server types the OpenTime
            // field is an empty string.
            var openTimeText = ETModel.AppTypeHelper.Is(ETModel.App.AppType, ETModel.AppType.Game)
                ? ETModel.DateMgr.Game.GetTimeDesc(ETModel.App.OpenTime, "yyyyMMddHHmmss")
                : string.Empty;
            // Emits one pipe-separated line, e.g.
            // "ServerSnapshot|State=<desc>|Time=<now>|OpenTime=<yyyyMMddHHmmss or empty>".
            context.Print($"ServerSnapshot|State={state}|Time={nowText}|OpenTime={openTimeText}");
        }

        public ETModel.ETTask Open(ExecutionContext context)
        {
            // Unlike Ready, this does not set the state at once; SetOpenState polls until the
            // server reports a normal state.
            return SetOpenState(context);
        }

        public ETModel.ETTask Ready(ExecutionContext context)
        {
            return SetState(context, ETModel.ServerState.Ready);
        }

        public void SetWhitelist()
        {
            var instance = ETModel.SingleComponent<ETModel.WhiteListComponent>.Instance;
            // With no whitelist component present the command does nothing; the getters below
            // return null in the same case.
            if (instance == null) return;
            ETHotfix.WhiteListSystem.Load(instance);
        }

        public ETModel.DData GetWhitelist()
        {
            var instance = ETModel.SingleComponent<ETModel.WhiteListComponent>.Instance;
            if (instance == null) return null;
            return ETHotfix.WhiteListSystem.GetDetail(instance);
        }

        public string GetWhiteIps()
        {
            var instance = ETModel.SingleComponent<ETModel.WhiteListComponent>.Instance;
            if (instance == null) return null;
            return ETHotfix.WhiteListSystem.GetWhiteIps(instance);
        }

        public string GetBlackIps()
        {
            var instance = ETModel.SingleComponent<ETModel.WhiteListComponent>.Instance;
            if (instance == null) return null;
            return ETHotfix.WhiteListSystem.GetBlackIps(instance);
        }

        public string GetWhiteUsers()
        {
            var instance = ETModel.SingleComponent<ETModel.WhiteListComponent>.Instance;
            if (instance == null) return null;
            return ETHotfix.WhiteListSystem.GetWhiteUsers(instance);
        }

        public string GetBlackUsers()
        {
            var instance = ETModel.SingleComponent<ETModel.WhiteListComponent>.Instance;
            if (instance == null) return null;
            return ETHotfix.WhiteListSystem.GetBlackUsers(instance);
        }

        public string GetBlackChats()
        {
            var instance = ETModel.SingleComponent<ETModel.WhiteListComponent>.Instance;
            if (instance == null) return null;
            return ETHotfix.WhiteListSystem.GetBlackChats(instance);
        }

        public ETModel.DData GetVersion()
        {
            // Returns the component's Config object itself as the command result.
            return ETModel.SingleComponent<ETModel.VersionComponent>.Instance.Config;
        }

        public void SetVersion()
        {
            // Same call as ReloadVersion; both reload version data from the same component.
            ETHotfix.VersionComponentSystem.Load(ETModel.SingleComponent<ETModel.VersionComponent>.Instance);
        }

        public void ReloadCluster()
        {
            ETModel.SingleComponent<ETModel.ServerConfigComponent>.Instance.Reload();
        }

        public void ReloadVersion()
        {
            ETHotfix.VersionComponentSystem.Load(ETModel.SingleComponent<ETModel.VersionComponent>.Instance);
        }

        public string Now()
        {
            return ETModel.DateMgr.Game.GetFormatTime("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Parses a 14-digit year-month-day-hour-minute-second text into the game clock's numeric
        /// time.
        /// </summary>
        public long Time(string desc)
        {
            return ETModel.DateMgr.Game.GetTime(desc, "yyyyMMddHHmmss");
        }

        /// <summary>
        /// The public default format is the readable "yyyy-MM-dd HH:mm:ss", while the helper
        /// FormatTime defaults to the compact "yyyyMMddHHmmss".
        /// </summary>
        public string Time(long time, string format = "yyyy-MM-dd HH:mm:ss")
        {
            return FormatTime(time, format);
        }

        protected string FormatTime(long time, string format = "yyyyMMddHHmmss")
        {
            return ETModel.DateMgr.Game.GetTimeDesc(time, format);
        }

        public void Top(ExecutionContext context)
        {
            // Prints the Total of the lock lists for the DB, Account, Login and Player types on
            // one line.
            context.Print($"DB:{GetTop(ETModel.CoroutineLockType.DB)} || Account:{GetTop(ETModel.CoroutineLockType.Account)} || " +
                $"Login:{GetTop(ETModel.CoroutineLockType.Login)} || Player:{GetTop(ETModel.CoroutineLockType.Player)}");
        }

        protected int GetTop(ETModel.CoroutineLockType type)
        {
            // Reads the lock list for the type from the CoroutineLockComponent entity and returns
            // its Total.
            return ETModel.SingleEntity<ETModel.CoroutineLockComponent>.Instance.Get(type).Total;
        }

        public void PeekPlayerLock(ExecutionContext context, string guid)
        {
            // Player lock queues are keyed by the guid's UID(), so the same guid text always maps
            // to the same queue key.
            var lockQueue = GetLock(ETModel.CoroutineLockType.Player, guid.UID());
            if (lockQueue == null)
            {
                context.Print("玩家(" + guid + ")操作队列为空");
                return;
            }
            // Peek shows the entry at the head of the queue without removing it.
            context.Print($"玩家({guid})当前执行操作为：{lockQueue.Peek()}");
        }

        public void ListPlayerLock(ExecutionContext context, string guid)
        {
            var lockQueue = GetLock(ETModel.CoroutineLockType.Player, guid.UID());
            if (lockQueue == null)
            {
                context.Print("玩家(" + guid + ")操作队列为空");
                return;
            }
            context.Print("玩家(" + guid + ")操作队列为：");
            // Iterates a ToArray snapshot of the queue and prints one entry per line.
            foreach (var info in lockQueue.ToArray())
            {
                context.Print($"{info}");
            }
        }

        public void ReleasePlayerLock(ExecutionContext context, string guid)
        {
            // If no queue exists for the player, nothing is printed at all.
            var lockQueue = GetLock(ETModel.CoroutineLockType.Player, guid.UID());
            if (lockQueue != null)
            {
                // Release(true) is called before Notify, so the queue is released before waiters
                // are woken.
                lockQueue.Release(true);
                lockQueue.Notify();
                context.Print("玩家(" + guid + ")操作队列已唤醒");
            }
        }

        public void PeekLoginLock(ExecutionContext context, string account)
        {
            // Login queues are keyed by account.GetHashCode() widened to long, so this finds a
            // queue only if it was registered under that same hash.
            var lockQueue = GetLock(ETModel.CoroutineLockType.Login, account.GetHashCode());
            if (lockQueue == null)
            {
                context.Print("玩家(" + account + ")登录队列为空");
                return;
            }
            context.Print($"玩家({account})当前执行登录为：{lockQueue.Peek()}");
        }

        public void ListLoginLock(ExecutionContext context, string account)
        {
            var lockQueue = GetLock(ETModel.CoroutineLockType.Login, account.GetHashCode());
            if (lockQueue == null)
            {
                context.Print("玩家(" + account + ")登录队列为空");
                return;
            }
            context.Print("玩家(" + account + ")登录队列为：");
            foreach (var info in lockQueue.ToArray())
            {
                context.Print($"{info}");
            }
        }

        public void ReleaseLoginLock(ExecutionContext context, string account)
        {
            var lockQueue = GetLock(ETModel.CoroutineLockType.Login, account.GetHashCode());
            if (lockQueue != null)
            {
                lockQueue.Release(true);
                lockQueue.Notify();
                context.Print("玩家(" + account + ")登录队列已唤醒");
            }
        }

        /// <summary>
        /// Returns null when the lock list has no queue for the key; callers treat null as an empty
        /// queue. Virtual, so a derived provider can change the lookup.
        /// </summary>
        protected virtual ETModel.CoroutineLockQueue GetLock(ETModel.CoroutineLockType type, long key)
        {
            var lockList = ETModel.SingleEntity<ETModel.CoroutineLockComponent>.Instance.Get(type);
            if (lockList.TryGetValue(key, out var lockQueue))
            {
                return lockQueue;
            }
            return null;
        }

        public void ReloadConfig()
        {
            // Server resources are initialized first, before the config tables are reloaded from
            // them.
            ETModel.ServerResources.Initialize();
            ETHotfix.ConfigComponentHelper.Load(ETModel.SingleComponent<ETModel.ConfigComponent>.Instance);
            // Gift codes are reloaded only on a Gate server; other server types skip this step.
            if (ETModel.AppTypeHelper.Is(ETModel.App.AppType, ETModel.AppType.Gate)) ETHotfix.GiftCodeComponentSystem.Load(ETModel.SingleComponent<ETModel.GiftCodeComponent>.Instance);
            // Version data is reloaded last, after the config tables.
            ETHotfix.VersionComponentSystem.Load(ETModel.SingleComponent<ETModel.VersionComponent>.Instance);
        }

        protected void AssertM()
        {
            // Throws InvalidOperationException with the required server type as its message when
            // this process is not a Manager server.
            if (!ETModel.AppTypeHelper.Is(ETModel.App.AppType, ETModel.AppType.Manager)) throw new InvalidOperationException("ManagerServer");
        }

        protected void AssertG()
        {
            // Same guard for Game servers; commands call it first so nothing runs on the wrong
            // server type.
            if (!ETModel.AppTypeHelper.Is(ETModel.App.AppType, ETModel.AppType.Game)) throw new InvalidOperationException("GameServer");
        }

        protected async ETModel.ETTask SetOpenState(ExecutionContext context)
        {
            // Counts failed readiness checks. Trace: checks 1 to 8 each print and wait 1000 ms;
            // the ninth failing check makes ++times equal 9, which exceeds 8, so it gives up after
            // about eight seconds of waiting.
            var times = 0;
            int state;
            while (true)
            {
                state = ETModel.SingleComponent<ETModel.ServerStateComponent>.Instance.GetState();
                // Once the state counts as normal, it is switched to Open through SetState, which
                // also prints the new state.
                if (ETModel.ServerState.IsNormal(state))
                {
                    await SetState(context, ETModel.ServerState.Open);
                    break;
                }
                if (++times > 8)
                {
                    context.Print("等待服务器[" + ETModel.App.Name + "]就绪超时!!!");
                    break;
                }
                context.Print($"等待服务器[{ETModel.App.Name}@{ETModel.ServerState.GetDesc(ETModel.SingleComponent<ETModel.ServerStateComponent>.Instance.GetState())}]就绪{times}");
                // WaitAsync returning true means the wait ran its course, so the loop checks
                // again; a false result is reported as cancellation and ends the loop.
                if (await ETModel.TimerComponent.Instance.WaitAsync(1000)) continue;
                context.Print($"设置服务器[{ETModel.App.Name}@{ETModel.ServerState.GetDesc(ETModel.SingleComponent<ETModel.ServerStateComponent>.Instance.GetState())}]对外状态已取消!!!");
                break;
            }
        }

        public void Total(ExecutionContext context)
        {
            AssertG();
            // Prints the session count over the loaded player count for this game server's DistId.
            context.Print($"游戏服[{ETModel.App.DistId}]当前用户：{ETModel.SingleComponent<ETModel.PlayerSessionComponent>.Instance.Count}/{ETModel.SingleComponent<ETModel.PlayerComponent>.Instance.Count}");
        }

        public void Detail(ExecutionContext context)
        {
            // Total runs AssertG, so on a non-game server this throws before any player is listed.
            Total(context);
            var players = ETModel.SingleComponent<ETModel.PlayerComponent>.Instance.GetAll();
            foreach (var player in players)
            {
                // Prints guid, name, ip, address and connection flag for each loaded player, read
                // through player.Role.Profile.
                context.Print($"[{player.Guid}-{player.Name}-{player.Role.Profile.Ip}-{player.Role.Profile.Address}-active:{player.IsConnected}]");
            }
        }

        public int GetGameRegistered()
        {
            AssertG();
            return ETModel.GameWorld.I.Misc.TotalRegister;
        }

        public string GetOpenTime()
        {
            AssertG();
            return ETModel.DateMgr.Game.GetTimeDesc(ETModel.App.OpenTime, "yyyyMMddHHmmss");
        }

        public void Disable(ExecutionContext context, int msgId)
        {
            // msgId is cast to ushort; in the default unchecked context values outside 0 to 65535
            // wrap, e.g. 65538 becomes 2.
            ETModel.SingleComponent<ETModel.CommandComponent>.Instance.Disable((ushort)msgId);
            // The printed name is looked up by the same ushort id that was just disabled.
            context.Print("指令(" + ETHotfix.RoleCommandSystem.GetName(ETModel.SingleComponent<ETModel.CommandComponent>.Instance, (ushort)msgId) + ")已屏蔽");
        }

        public void Enable(ExecutionContext context, int msgId)
        {
            // Restore is the counterpart of Disable for the same ushort id.
            ETModel.SingleComponent<ETModel.CommandComponent>.Instance.Restore((ushort)msgId);
            context.Print("指令(" + ETHotfix.RoleCommandSystem.GetName(ETModel.SingleComponent<ETModel.CommandComponent>.Instance, (ushort)msgId) + ")已启用");
        }

        public ETModel.ETTask<string> GetNameByGuid(string guid)
        {
            AssertG();
            // Returns the name system's task directly, so the caller awaits the lookup.
            return ETHotfix.NameComponentSystem.GetNameByGuid(ETModel.SingleComponent<ETModel.NameComponent>.Instance, guid);
        }

        public ETModel.ETTask<string> GetGuidByName(string name)
        {
            AssertG();
            return ETHotfix.NameComponentSystem.GetGuidByName(ETModel.SingleComponent<ETModel.NameComponent>.Instance, name);
        }

        public void Kickout(string guid, string prompt)
        {
            AssertG();
            // The kick is started with Coroutine() and not awaited, so the command returns before
            // the player is removed.
            ETHotfix.LoginComponentSystem.Kickout(ETModel.SingleComponent<ETModel.LoginComponent>.Instance, guid.UID(), prompt).Coroutine();
        }

        public void Kickout(string prompt = null)
        {
            AssertG();
            // Kicks every current session's player by ActorId. Each kick is started without
            // awaiting, so they run at the same time.
            var sessions = ETModel.SingleComponent<ETModel.PlayerSessionComponent>.Instance.GetAll();
            foreach (var session in sessions)
            {
                ETHotfix.LoginComponentSystem.Kickout(ETModel.SingleComponent<ETModel.LoginComponent>.Instance, session.Player.ActorId, prompt).Coroutine();
            }
        }

        public async ETModel.ETTask AddFakeMoney(ExecutionContext context, string guid, int amount, string name)
        {
            AssertG();
            // The name check runs only when a name is given; a mismatch prints both names and
            // aborts before anything is pushed.
            if (!string.IsNullOrEmpty(name))
            {
                var currentName = await GetNameByGuid(guid);
                if (currentName != name)
                {
                    context.Print($"The name of {guid}/{currentName} not match the target {name}");
                    return;
                }
            }
            // Pushes a "PushFakeMoney" message carrying the amount under key "num"; "success" is
            // printed once the push call returns.
            ETModel.SingleComponent<ETModel.PlayerComponent>.Instance.Push(guid, "PushFakeMoney", new ETModel.DData("num", amount));
            context.Print("success");
        }

        public void SetFirstChargeVersion(ExecutionContext context, string timeDesc)
        {
            // A null or empty timeDesc uses the game clock's current time; otherwise it must be in
            // "yyyyMMddHHmmss" form.
            var time = string.IsNullOrEmpty(timeDesc) ? ETModel.DateMgr.Game.Now : ETModel.DateMgr.Game.GetTime(timeDesc, "yyyyMMddHHmmss");
            ETHotfix.ChargeComponentSystem.SetFirstChargeVersion(ETModel.SingleComponent<ETModel.ChargeComponent>.Instance, time);
        }

        public async ETModel.ETTask ExportRole(ExecutionContext context, string guid)
        {
            AssertG();
            var prompt = await ETHotfix.PlayerComponentSystem.ExportRole(ETModel.SingleComponent<ETModel.PlayerComponent>.Instance, guid);
            context.Print(prompt);
        }

        public async ETModel.ETTask ExportRoleByName(ExecutionContext context, string name)
        {
            AssertG();
            var guid = await ETHotfix.NameComponentSystem.GetGuidByName(ETModel.SingleComponent<ETModel.NameComponent>.Instance, name);
            // An empty or null guid from the name lookup stops the export with a message.
            if (string.IsNullOrEmpty(guid))
            {
                context.Print("Can't find player of name " + name);
                return;
            }
            var prompt = await ETHotfix.PlayerComponentSystem.ExportRole(ETModel.SingleComponent<ETModel.PlayerComponent>.Instance, guid);
            context.Print(prompt);
        }

        public async ETModel.ETTask ExportRoleCos(ExecutionContext context, string guid)
        {
            AssertG();
            var prompt = await ETHotfix.PlayerComponentSystem.ExportRoleCos(ETModel.SingleComponent<ETModel.PlayerComponent>.Instance, guid);
            context.Print(prompt);
        }

        public async ETModel.ETTask ImportRole(ExecutionContext context, string guid, string fileName)
        {
            AssertG();
            var prompt = await ETHotfix.PlayerComponentSystem.ImportRole(ETModel.SingleComponent<ETModel.PlayerComponent>.Instance, guid, fileName);
            context.Print(prompt);
        }

        public async ETModel.ETTask ImportRoleCos(ExecutionContext context, string guid, string fromGuid, string prompt = null)
        {
            AssertG();
            var msg = await ETHotfix.PlayerComponentSystem.ImportRoleCos(ETModel.SingleComponent<ETModel.PlayerComponent>.Instance, guid, fromGuid, prompt);
            context.Print(msg);
        }

        /// <summary>
        /// Loads the player by UID, or prints a message and returns when none is found, then runs
        /// the action through PlayerSystem.Run.
        /// </summary>
        protected async ETModel.ETTask RUN(ExecutionContext context, string guid, Action<ETModel.Role> action, string actionName = "RUN")
        {
            AssertG();
            var player = await ETModel.SingleComponent<ETModel.PlayerComponent>.Instance.GetOrLoad(guid.UID());
            if (player == null)
            {
                context.Print("Can't find player of " + guid);
                return;
            }
            await ETHotfix.PlayerSystem.Run(player, action, actionName);
        }

        /// <summary>
        /// Same flow as the Action overload, for actions that return an ETTask.
        /// </summary>
        protected async ETModel.ETTask RUN(ExecutionContext context, string guid, Func<ETModel.Role, ETModel.ETTask> action, string actionName = "RUN")
        {
            AssertG();
            var player = await ETModel.SingleComponent<ETModel.PlayerComponent>.Instance.GetOrLoad(guid.UID());
            if (player == null)
            {
                context.Print("Can't find player of " + guid);
                return;
            }
            await ETHotfix.PlayerSystem.Run(player, action, actionName);
        }

        protected ETModel.ETTask RUN2(ExecutionContext context, string guid, Action<ETModel.Role> action, string actionName = "RUN2")
        {
            // Wraps the synchronous action in a function that runs it and returns CompletedTask,
            // so both forms share the async overload.
            return RUN2(context, guid, role => { action(role); return ETModel.ETTask.CompletedTask; }, actionName);
        }

        protected async ETModel.ETTask RUN2(ExecutionContext context, string guid, Func<ETModel.Role, ETModel.ETTask> action, string actionName = "RUN2")
        {
            AssertG();
            var player = await ETModel.SingleComponent<ETModel.PlayerComponent>.Instance.GetOrLoad(guid.UID());
            if (player == null)
            {
                context.Print("Can't find player of " + guid);
                return;
            }
            try
            {
                // Hands the action to PlayerComponent.Dispatch, passing the action name and 10000
                // along with it.
                await ETModel.SingleComponent<ETModel.PlayerComponent>.Instance.Dispatch(player, action, actionName, 10000);
            }
            finally
            {
                // Runs whether Dispatch succeeds or throws, so a player loaded only for this
                // command is offered for recycling either way.
                player.RecycleIfInactive(true);
            }
        }

        public void Horn(string content)
        {
            AssertG();
            // Sends the content as the single argument of a server horn with id 0.
            ETModel.SingleComponent<ETModel.PlayerComponent>.Instance.ServerHorn(0, new object[] { content });
        }

        public void DisableMail(ExecutionContext context)
        {
            // Disables four fixed message ids in turn; each Disable call prints its own line.
            Disable(context, 2202);
            Disable(context, 2203);
            Disable(context, 2205);
            Disable(context, 2206);
        }

        public void EnableMail(ExecutionContext context)
        {
            // Re-enables the same four ids that DisableMail disables.
            Enable(context, 2202);
            Enable(context, 2203);
            Enable(context, 2205);
            Enable(context, 2206);
        }

        public void SendMail(ExecutionContext context, int id)
        {
            AssertG();
            // Looks up the MailConfig by id; a missing config prints a message and sends nothing.
            var cfg = MailConfigCategory.Instance.Get(id);
            if (cfg == null)
            {
                context.Print($"没有编号为{id}的{nameof(MailConfig)}配置");
                return;
            }
            // The broadcast is started without awaiting, so "发送成功" only means the send was
            // started.
            ETHotfix.MailComponentSystem.WriteEveryoneAsync(ETModel.SingleEntity<ETModel.MailComponent>.Instance, cfg.Export()).Coroutine();
            context.Print("发送成功");
        }

        public void SendMail(ExecutionContext context, string guid, int id)
        {
            AssertG();
            var cfg = MailConfigCategory.Instance.Get(id);
            if (cfg == null)
            {
                context.Print($"没有编号为{id}的{nameof(MailConfig)}配置");
                return;
            }
            // Writes the exported config mail to the single given guid.
            ETHotfix.MailComponentSystem.WriteMail(ETModel.SingleEntity<ETModel.MailComponent>.Instance, guid, cfg.Export());
            context.Print("发送成功");
        }

        public void SendMail(ExecutionContext context, string[] guids, int id)
        {
            AssertG();
            var cfg = MailConfigCategory.Instance.Get(id);
            if (cfg == null)
            {
                context.Print($"没有编号为{id}的{nameof(MailConfig)}配置");
                return;
            }
            // Same as the single-guid overload, but passes the whole guid array in one call.
            ETHotfix.MailComponentSystem.WriteMail(ETModel.SingleEntity<ETModel.MailComponent>.Instance, guids, cfg.Export());
            context.Print("发送成功");
        }

        public void SendEveryone(string title, string content, int[] bonusList = null, bool checkRoleCreated = true)
        {
            // A null bonus list posts a mail without attachments; an empty array still takes the
            // attachment path.
            if (bonusList == null)
            {
                // Mail type 9, with KeepSendTime applied; CheckRoleCreated is added only when
                // checkRoleCreated is true, which is the default.
                var body = ETModel.Mail.Everyone.Create(title, content).SetType(9).KeepSendTime();
                if (checkRoleCreated) body.CheckRoleCreated();
                ETHotfix.MailComponentSystem.Post(body);
                return;
            }
            // Converts the int list to bonus data and attaches it under the sender label "管理员".
            var bonus = ETModel.BonusInfos.ToBonus(bonusList);
            var body1 = ETModel.Mail.Everyone.Create(title, content).SetType(9).SetAttach(bonus, "管理员").KeepSendTime();
            if (checkRoleCreated) body1.CheckRoleCreated();
            ETHotfix.MailComponentSystem.Post(body1);
        }

        public void SendPersonal(string guid, string title, string content, int[] bonusList = null)
        {
            // Personal mail uses the same type and attachment rules as SendEveryone, but without
            // KeepSendTime or CheckRoleCreated.
            if (bonusList == null)
            {
                ETHotfix.MailComponentSystem.Post(ETModel.Mail.Personal.Create(title, content).SetType(9), guid);
                return;
            }
            var bonus = ETModel.BonusInfos.ToBonus(bonusList);
            ETHotfix.MailComponentSystem.Post(ETModel.Mail.Personal.Create(title, content).SetType(9).SetAttach(bonus, "管理员"), guid);
        }

        public void SendPersonal(string[] guids, string title, string content, int[] bonusList = null)
        {
            if (bonusList == null)
            {
                // Same as the single-guid overload, posting to every guid in the array.
                ETHotfix.MailComponentSystem.Post(ETModel.Mail.Personal.Create(title, content).SetType(9), guids);
                return;
            }
            var bonus = ETModel.BonusInfos.ToBonus(bonusList);
            ETHotfix.MailComponentSystem.Post(ETModel.Mail.Personal.Create(title, content).SetType(9).SetAttach(bonus, "管理员"), guids);
        }

        public ETModel.ETTask ReadSystemMail(ExecutionContext context, long fromVersion = 0)
        {
            // System mail is read under MailComponent.SystemRole with the same ReadMail logic.
            return ReadMail(context, ETModel.MailComponent.SystemRole, fromVersion);
        }

        public async ETModel.ETTask ReadMail(ExecutionContext context, string role, long fromVersion = 0)
        {
            var mails = await ETHotfix.MailComponentSystem.ReadRangeAsync(ETModel.SingleEntity<ETModel.MailComponent>.Instance, role, fromVersion);
            // The header shows the requested starting version and the Version of the returned mail
            // set.
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}-{role}] 读取邮件数据({fromVersion}-{mails.Version})：");
            // When Datas is null only the header is printed.
            if (mails.Datas != null)
            {
                var keys = mails.Datas.Keys.ToArray();
                // Keys are parsed as ulong for sorting, so a key that is not an unsigned integer
                // makes ulong.Parse throw.
                keys.SortQ(v => ulong.Parse(v), true);
                var datas = mails.Datas;
                foreach (var key in keys)
                {
                    context.Print(key + "=> " + datas[key]);
                }
            }
        }

        public ETModel.ETTask DeleteSystemMail(ExecutionContext context, string index)
        {
            // Delegates to DeleteMail with the system role.
            return DeleteMail(context, ETModel.MailComponent.SystemRole, index);
        }

        public async ETModel.ETTask DeleteMail(ExecutionContext context, string role, string index)
        {
            // The confirmation is printed after the delete task completes and does not report
            // whether the index existed.
            await ETHotfix.MailComponentSystem.DeleteMailAsync(ETModel.SingleEntity<ETModel.MailComponent>.Instance, role, index);
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}-{role}] 删除邮件数据({index})");
        }

        public ETModel.ETTask DeleteSystemMail(ExecutionContext context, string[] mails)
        {
            return DeleteMail(context, ETModel.MailComponent.SystemRole, mails);
        }

        public async ETModel.ETTask DeleteMail(ExecutionContext context, string role, string[] mails)
        {
            await ETHotfix.MailComponentSystem.DeleteMailAsync(ETModel.SingleEntity<ETModel.MailComponent>.Instance, role, mails);
            // Deletes several indices in one call and prints them joined with commas.
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}-{role}] 删除邮件数据({string.Join(',', mails)})");
        }

        public ETModel.ETTask DeleteSystemMailByTitle(ExecutionContext context, string title)
        {
            return DeleteMailByTitle(context, ETModel.MailComponent.SystemRole, title);
        }

        public async ETModel.ETTask DeleteMailByTitle(ExecutionContext context, string role, string title)
        {
            // The printed count is the number of mails the title delete returned as removed.
            var count = await ETHotfix.MailComponentSystem.DeleteMailByTitleAsync(ETModel.SingleEntity<ETModel.MailComponent>.Instance, role, title);
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}-{role}] 删除标题为 {title} 的邮件数据，共{count}封");
        }

        public ETModel.ETTask ClearSystemMail(ExecutionContext context)
        {
            return ClearMail(context, ETModel.MailComponent.SystemRole);
        }

        public async ETModel.ETTask ClearMail(ExecutionContext context, string role)
        {
            // Clears all mail stored for the role, then prints a confirmation.
            await ETHotfix.MailComponentSystem.ClearAsync(ETModel.SingleEntity<ETModel.MailComponent>.Instance, role);
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}-{role}] 清除邮件数据");
        }

        public void ClearChat(ExecutionContext context)
        {
            // The three Clear overloads cover all chat data, one channel, or one type within a
            // channel.
            ETHotfix.ChatComponentSystem.Clear(ETModel.SingleComponent<ETModel.ChatComponent>.Instance);
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}] 清空所有聊天数据");
        }

        public void ClearChatChannel(ExecutionContext context, int channel)
        {
            ETHotfix.ChatComponentSystem.Clear(ETModel.SingleComponent<ETModel.ChatComponent>.Instance, channel);
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}] 清空聊天频道[{channel}]数据");
        }

        public void ClearChatType(ExecutionContext context, int channel, int type)
        {
            ETHotfix.ChatComponentSystem.Clear(ETModel.SingleComponent<ETModel.ChatComponent>.Instance, channel, type);
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}] 清空聊天频道[{channel}-{type}]数据");
        }

        /// <summary>
        /// 根据角色id清空聊天内容
        /// </summary>
        public void ClearChatRole(ExecutionContext context, string guid)
        {
            // Removes chat entries for one role guid.
            ETHotfix.ChatComponentSystem.Remove(ETModel.SingleComponent<ETModel.ChatComponent>.Instance, guid);
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}] 清空指定玩家{guid}的聊天数据");
        }

        public async ETModel.ETTask RemoveAllRoleKey(ExecutionContext context, string key)
        {
            // The doubled braces print a literal "{guid}" placeholder in the message.
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}] 开始删除所有玩家的 {{guid}}:{key} 数据");
            var count = 0;
            var total = 0;
            // With a null guid list the loop is skipped and the summary reports 0/0.
            var guids = await ETHotfix.NameComponentSystem.GetAllRoleGuids(ETModel.SingleComponent<ETModel.NameComponent>.Instance);
            if (guids != null)
            {
                total = guids.Length;
                // Keys are removed one at a time, each awaited before the next; count only grows
                // when RemoveKeyAsync reports a removal.
                foreach (var guid in guids)
                {
                    var redisKey = ETModel.RedisConst.GenerateKey(guid, key);
                    var removed = await ETModel.Redis.USER.RemoveKeyAsync(redisKey);
                    if (removed) count++;
                }
            }
            // Summary example: 120 guids with 95 keys actually removed prints (95/120).
            context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}] 完成删除所有玩家的 {{guid}}:{key} 数据({count}/{total})");
        }

        public async ETModel.ETTask RemoveRoleKey(ExecutionContext context, string guid, string key)
        {
            // Builds the same per-guid key form as RemoveAllRoleKey, but for a single role.
            var redisKey = ETModel.RedisConst.GenerateKey(guid, key);
            var removed = await ETModel.Redis.USER.RemoveKeyAsync(redisKey);
            // Prints success or failure based on whether RemoveKeyAsync reported a removal.
            if (removed) context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}] 删除玩家数据 {redisKey} 成功");
            else context.Print($"[{ETModel.App.Name}-{ETModel.App.DistId}] 删除玩家数据 {redisKey} 失败");
        }

        #endregion
    }
}
