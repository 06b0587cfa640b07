/*
 * Drives the gm console commands through TestEnv.Gm and checks both the printed log and the role
 * state each command leaves behind. Line and Arg turn a method name and C# values into one console
 * line. As sends the same line while acting as another server type, which is how the tests show
 * that game-only commands answer with an InvalidOperationException naming the server they need.
 * NewRole gives each test a freshly logged-in role of its own, and Mails and Attach poll and
 * flatten the mail store so rewards can be compared as id/amount pairs. Tests that swap shared
 * singletons or config put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The gm. commands of ReplCommandProvider.Fixes, .RoleFixes, .RoleWorkers and .Internal typed
    /// at the console: what they print and what they change.
    /// </summary>
    public class GmFixTests
    {
        /// <summary>
        /// A console line of the method and its arguments (strings quoted, arrays bracketed).
        /// </summary>
        internal static string Gm(string method, params object[] args) => TestEnv.Gm(Line(method, args));

        /// <summary>
        /// Each argument is preceded by one space, so no arguments give just gm.Method; for example
        /// ("Example", "a", 5, false) becomes gm.Example "a" 5 false.
        /// </summary>
        private static string Line(string method, object[] args) => "gm." + method + string.Concat(args.Select(a => " " + Arg(a)));

        /// <summary>
        /// Strings are quoted without escaping. Bools are written lower-case because bool.ToString
        /// gives True. String arrays are bracketed, with each element passed through Arg again so
        /// it is quoted. Every other value falls back to ToString.
        /// </summary>
        private static string Arg(object a) => a switch
        {
            string s => "\"" + s + "\"",
            bool b => b ? "true" : "false",
            string[] list => "[" + string.Join(",", list.Select(Arg)) + "]",
            _ => a.ToString(),
        };

        /// <summary>
        /// The line typed on a server of the one role; the role set back after.
        /// </summary>
        internal static string As(AppType type, string method, params object[] args) => GmTests.As(type, Line(method, args));

        /// <summary>
        /// The console is opened before the login so the gm commands have a console to run on; the
        /// account uses the gmf prefix.
        /// </summary>
        internal static Role NewRole()
        {
            TestEnv.Console();
            return TestEnv.RoleOf(TestEnv.Login("gmf"));
        }

        /// <summary>
        /// The role's mails of the title, oldest first, once there are count of them.
        /// </summary>
        private static DData[] Mails(string guid, string title, int count = 1)
        {
            DData[] mails = null;
            // Each try pumps the loop so queued mail sends can complete, then reads the mailbox
            // from index 0 and keeps the mails of the title ordered by index. With count 0 the
            // first read already passes, which lets a caller assert that nothing has arrived yet.
            TestEnv.WaitFor(() =>
            {
                TestEnv.Pump(10);
                mails = TestEnv.Run(MailComponentSystem.ReadRangeAsync(SingleEntity<MailComponent>.Instance, guid, 0)).Datas.Values
                    .Where(m => m.QueryString("title") == title).OrderBy(m => m.QueryLong("index")).ToArray();
                return mails.Length >= count;
            }, 3000);
            return mails;
        }

        private static int[] Attach(DData mail)
        {
            // Flattens every attachment into id then num; a mail of 300 of item 1002 gives { 1002,
            // 300 }.
            return mail.QueryDataArray("attach").SelectMany(a => new[] { a.QueryInt("id"), a.QueryInt("num") }).ToArray();
        }

        [Fact]
        public void ArgumentsAreEchoed()
        {
            // The bool arrives as False because the command formats the parsed value with
            // ToString. Arrays and DData arguments are echoed as JSON on a new line. A call whose
            // arguments fit no overload reports that no form matches.
            Assert.Equal("This is a Example, with args: a, 5, 6, False", Gm("Example", "a", 5, 6, false));
            Assert.Equal("This is a ExampleArray, with args:\n[1,2]", TestEnv.Gm("gm.ExampleArray [1,2]"));
            Assert.Equal("This is a ExampleDData, with args:\n{\"a\":1}", TestEnv.Gm("gm.ExampleDData {\"a\": 1}"));
            Assert.StartsWith("No form of gm.Example", Gm("Example", 1));
        }

        [Fact]
        public void ThemeRankIsSettledForItsDist()
        {
            Role role = NewRole();
            // The start of the settled day as a game-clock time; it becomes part of the balance
            // key below.
            long date = DateMgr.Game.GetTime("20260105000000", "yyyyMMddHHmmss");
            // Two scores in rank 2001 for theme 705: the role's 50 and 5 for a second guid.
            TestEnv.Run(Api.Rank.InsertAsync(2001, 705, date, role.Guid, 50));
            TestEnv.Run(Api.Rank.InsertAsync(2001, 705, date, "low" + role.Guid, 5));

            // Given a last argument of 10, the balance holds only the member who scored 50. It is
            // stored under server, theme and start time joined by colons.
            Assert.Equal("完成结算指定区组[S1-1]活动排行[705-心愿冲榜]奖励[20260105000000-20260106000000]", Gm("RankBalanceTheme", 705, "20260105000000", "20260106000000", 10));
            DData balance = SingleComponent<ZoneThemeComponent>.Instance.Balances[$"1:705:{date}"];
            Assert.Equal(new[] { role.Guid }, balance.QueryDataArray("members").Select(m => m.QueryString("guid")));

            // RankBalanceThemeTo checks the server, then the theme type, then whether the theme
            // may be settled outside the zone. Themes 706 and 705 are both refused here, and 705
            // is refused again when sent as a game server.
            Assert.Equal("指定游戏服 [9] 不存在", Gm("RankBalanceThemeTo", 9, 705, date, date));
            Assert.Equal("指定活动类型 [9999] 不存在", Gm("RankBalanceThemeTo", 1, 9999, date, date));
            Assert.Equal("活动[706-心愿本服榜]排行结算仅支持战区结算", Gm("RankBalanceThemeTo", 1, 706, "20260105000000", "20260106000000"));
            Assert.Equal("活动[705-心愿冲榜]排行结算仅支持战区结算", As(AppType.Game, "RankBalanceTheme", 705, date, date));
        }

        [Fact]
        public void SettledThemeRankMembersAreMailedTheirRankRewardAtTheBonusTime()
        {
            TestEnv.SetGameNow("2026-12-09 12:00:00");
            TestEnv.Console();
            string session = TestEnv.Login("gmf");
            Role role = TestEnv.RoleOf(session);
            // Setting a wish and making one draw give the role a score in theme 705, so the settle
            // over that day includes it.
            Assert.True(TestEnv.Cmd(session, "THEME_WISH_DRAW_SET", new DData("id", 705, "wish", 133)).IsSuccess());
            Assert.True(TestEnv.Cmd(session, "THEME_SHAPE_DRAW", new DData("id", 705, "num", 1)).IsSuccess());

            // Settling only schedules the reward. No mail exists until the clock moves past the
            // end time, and then a single mail holds 300 of item 1002.
            TestEnv.Gm("gm.RankBalanceTheme 705 \"20261209000000\" \"20261210000000\" 1");
            string title = Mail.Localize("Mail_ThemeRankTitle");
            Assert.Empty(Mails(role.Guid, title, 0));
            TestEnv.MoveTo("2026-12-10 00:00:01");
            Assert.Equal(new[] { 1002, 300 }, Attach(Mails(role.Guid, title).Single()));
        }

        [Fact]
        public void CrossServerPlaysAreKeptUp()
        {
            Role role = NewRole();
            var cup = SingleComponent<ZoneDestinyArenaCupComponent>.Instance;
            // Starting a cup season raises Season by one. Member a is mapped to group 1 in Members
            // but listed in group 2, so the repair moves it and counts two changes.
            Assert.Equal($"铁域模拟战第{cup.Season + 1}赛季开始", Gm("GMDestinyArenaCupSeasonBegin"));
            cup.Members["a"] = 1;
            cup.Groups[2] = new List<string> { "a" };
            Assert.Equal($"分组2移除成员a\n分组1加入成员a\n铁域模拟战第{cup.Season}赛季修复完成：2处", Gm("FixDestinyArenaCup"));
            Assert.Equal(new[] { "a" }, cup.Groups[1]);

            TestEnv.SetGameNow("2026-01-20 00:00:00");
            var arena = SingleComponent<ZoneDestinyArenaComponent>.Instance;
            // With the arena timer disposed, the repair builds a new one and sets the arena to
            // season 2 in the Begin state for the set time.
            arena.Timer.Dispose();
            Assert.StartsWith("铁域争锋计时器已重建：赛季2 状态1", Gm("GMDestinyArenaTimerRepair"));
            Assert.Equal((2, ZoneDestinyArenaComponentSystem.Begin), (arena.Season, arena.State));

            // The days at the season start are of the zone's newest server, S2 (opened 2026-02-01).
            TestEnv.SetGameNow("2026-12-16 00:00:00");
            Assert.Equal($"服务器ID:1，神陨链接大区ID:51，跨服ID:101，神陨赛季开始时间:20261215000000/{DateMgr.Game.GetTime("2026-12-15 00:00:00")}，首服ID:1，神陨开始时尾服开启天数:318", Gm("GMLogGodFallService"));
            // Clears the clock shift set above before the zone-server call, which refuses because
            // the command needs a game server.
            DateMgr.Game.Offset = 0;
            Assert.Equal("InvalidOperationException: GameServer", As(AppType.Zone, "GMLogGodFallService"));
            // A member added to remote service 52 is removed by guid, and the log names the
            // service it left.
            AreaGodFallServiceProxy.Remote.AddMember(52, role.Guid);
            Assert.Equal($"神陨服务[52]移除成员{role.Guid}", Gm("GMRemoveGodFallMember", role.Guid));

            var members = SingleComponent<ZoneLegionCupComponent>.Instance.Data.Members;
            // Only the member with a team list is printed; the idle one with no kills or team does
            // not show in DebugLegionCup's line.
            members[role.Guid] = new ZoneLegionCupMember { Guid = role.Guid, MaxMemberWinTimes = new DData("m1", 3), TeamList = { "m1", "m2" } };
            members["idle"] = new ZoneLegionCupMember { Guid = "idle" };
            Assert.Equal($"guid:{role.Guid}   killData:{{\"m1\":3}}   成员列表：m1,m2", Gm("DebugLegionCup"));
        }

        [Fact]
        public void ItemsAndDiamondsAreFixed()
        {
            Role role = NewRole();
            // who is the server-name-guid tag that the item commands put at the start of each log
            // line.
            string g = role.Guid, who = $"S1-{role.Name}-{g}";
            // A count of 0 is refused with the guid and item in the message, and the same check
            // guards rollback, cost and chip deduction below.
            Assert.Equal($"{who}补偿5个1201道具", Gm("GiveBonus", g, 1201, 5));
            Assert.Equal($"补偿{g}的1201道具时，输入数量不正确：0", Gm("GiveBonus", g, 1201, 0));
            // With 5 of item 1201 held, a rollback of 9 at 10 each deducts the 5 there are and
            // returns 50 of item 1002; a second rollback finds none.
            Assert.Equal($"{who}扣除5个1201道具\n{who}返还50个1002道具", Gm("RollbackItem", g, 1201, 9, 10));
            Assert.Equal($"{who}不存在指定的道具: 1201", Gm("RollbackItem", g, 1201, 1, 10));
            Assert.Equal($"回退{g}的1201道具时，输入数量不正确：-1", Gm("RollbackItem", g, 1201, -1));
            Assert.Equal(50, role.GetItemNum(1002));

            // AddDiamond prints nothing. Diamonds are item 1002, so 50 becomes 150, and a cost of
            // 40 then leaves 110.
            Assert.Equal("", Gm("AddDiamond", g, 100));
            Assert.Equal(150, role.GetItemNum(1002));
            Assert.Equal($"{who}扣除40个1002道具", Gm("CostItem", g, 1002, 40));
            // CostItem fails outright when the amount is more than the role holds, and takes
            // nothing.
            Assert.Equal($"{who}扣除200个1002道具失败：NotEnough_Diamond", Gm("CostItem", g, 1002, 200));
            Assert.Equal($"扣除{g}的1002道具时，输入数量不正确：0", Gm("CostItem", g, 1002, 0));
            // Asked for 120 with 110 held, FixItem takes all 110 and reports 0 left instead of
            // failing the way CostItem does.
            Assert.Equal($"{who}钻石不足，当前拥有 110 ！！！\n{who}扣除钻石完成，实际扣除110，当前拥有 0", Gm("FixItem", g, 1002, 120));

            role.GiveBonus(1203, 7, "test");
            // After the 7 given, FixShopLimit and a FixItem of 3 together leave 2 of item 1203; an
            // unknown guid is reported as a missing player.
            Assert.Equal("", Gm("FixShopLimit", g, 1203, 5));
            Assert.Equal($"{who}扣除道具1203完成，实际扣除3，当前拥有 2", Gm("FixItem", g, 1203, 3));
            Assert.Equal("Can't find player of nosuchrole", Gm("FixItem", "nosuchrole", 1203, 3));
            // A role not logged in is loaded for the fix, and keeps it.
            string offline = TestEnv.Run(RoleSystem.RegisterAccount("gmf" + Guid.NewGuid().ToString("N"), "pw"));
            // The role has never logged in; the saved Profile in Redis showing 100 diamonds proves
            // the change was written back.
            Gm("AddDiamond", offline, 100);
            Assert.Contains("\"Diamond\":100,", TestEnv.Run(Redis.USER.GetAsync(RedisConst.GenerateKey(offline, "Profile"))));
            // Sent as the manager server the command refuses, and the role's counts stay as the
            // game server left them.
            Assert.Equal("InvalidOperationException: GameServer", As(AppType.Manager, "AddDiamond", g, 5));
            Assert.Equal((2, 0), (role.GetItemNum(1203), role.GetItemNum(1002)));
        }

        private static HeroEquipEns Wear(Role role, int classId, UnitEns unit)
        {
            // Equiper is the wearing unit's IID, or 0 for an equip left loose. The unit's slot for
            // the class's equip type is pointed at the new equip so both sides agree.
            HeroEquipEns equip = role.HeroEquips.Add(new HeroEquipEns { ClassId = classId, Equiper = unit?.IID ?? 0 });
            unit?.SetEquip(ItemConfigCategory.Instance.GetEquipType(classId), equip.IID);
            return equip;
        }

        [Fact]
        public void EquipChipsAreTakenFromBagEquipsAndThenHeroes()
        {
            Role role = NewRole();
            string g = role.Guid, who = $"S1-{role.Name}-{g}";
            UnitEns unit = role.UnitContainer.Add(131, 3);
            Wear(role, 5101, unit);
            role.GiveBonus(15101, 5, "test");
            role.GiveBonus(5101, 3, "test");

            // A stack gives the chips one equip decomposes into (30), two of them for 35.
            string log = Gm("FixEquipChip", g, 15101, 40);
            // The bag holds 5 chips and 35 more are needed, so two bag equips are decomposed for
            // 60, giving 65. Taking 40 leaves 25, and one equip stays in the bag.
            Assert.EndsWith($"{who}扣除装备碎片15101成功，共扣除40个，当前背包剩余25个", log);
            Assert.Equal((25, 1), (role.GetItemNum(15101), role.Equips.Get(5101).Amount));

            // Asking for 100 with 25 held decomposes the last bag equip, then takes the worn one
            // off the hero and decomposes it, reaching 85. All 85 are taken and 15 stay owed.
            log = Gm("FixEquipChip", g, 15101, 100);
            Assert.Contains($"{who}脱下英雄131({unit.IID})的装备5101", log);
            Assert.EndsWith($"{who}所有装备5101已脱下分解，装备碎片15101仍不足，已扣除85个，剩余需要扣除15个", log);
            Assert.Equal((0, 0, 0), (role.HeroEquips.Items.Count + role.Equips.Items.Count, unit.Equips.Count, role.GetItemNum(15101)));

            // Items that are not equip chips are refused before any count check.
            Assert.Equal("道具1201不是装备碎片", Gm("FixEquipChip", g, 1201, 1));
            Assert.Equal($"扣除{g}的装备碎片15101时，输入数量不正确：0", Gm("FixEquipChip", g, 15101, 0));
        }

        [Fact]
        public void GodEquipsAreDecomposedForTheirRewards()
        {
            TestEnv.Console();
            string s = TestEnv.Login("gmf");
            Role role = TestEnv.RoleOf(s);
            string g = role.Guid;
            UnitEns unit = role.UnitContainer.Add(131, 3);
            HeroEquipEns worn = Wear(role, 5201, unit);
            HeroEquipEns orange = Wear(role, 5101, unit);
            HeroEquipEns loose = Wear(role, 5201, null);

            // FixHolyEquip takes the equip's UID string. Removing a worn god equip clears the
            // wearer's slot, leaving only the 5101 in the weapon slot, and pays 50 of item 15201
            // and 1 of item 8400.
            Assert.Equal("神装扣除成功：5201", Gm("FixHolyEquip", g, worn.IID.UID()));
            Assert.DoesNotContain(worn, role.HeroEquips.Items.Values);
            Assert.Equal(new[] { (int)EquipType.Weapon }, unit.Equips.Keys);
            Assert.Equal((50, 1), (role.GetItemNum(15201), role.GetItemNum(8400)));
            // The client is told of the wearer's change in its next reply, once.
            DData extra = TestEnv.Cmd(s, "THEME_SET_NEW").QueryDataArray("extra").Single();
            Assert.Equal((23, unit.IID), (extra.QueryInt("type"), extra.QueryLong("id")));
            // A second reply carries no extra, so the wearer change is delivered only once.
            Assert.Null(TestEnv.Cmd(s, "THEME_SET_NEW").Query("extra"));
            // One not worn leaves too, so it is not paid twice.
            Assert.Equal("神装扣除成功：5201", Gm("FixHolyEquip", g, loose.IID.UID()));
            // The same UID a second time finds nothing, a non-god equip is refused, and an
            // unparsable UID is reported as input.
            Assert.Equal($"不存在装备：{loose.IID.UID()}", Gm("FixHolyEquip", g, loose.IID.UID()));
            Assert.Equal($"装备不是神装：3---{orange.IID.UID()}", Gm("FixHolyEquip", g, orange.IID.UID()));
            Assert.Equal("输入装备UID错误：-", Gm("FixHolyEquip", g, "-"));

            role.GiveBonus(5201, 2, "test");
            // With 2 of 5201 in the bag, FixHolyEquip2 deducts one directly and decomposes it.
            // This third payout brings item 15201 to 150 and item 8400 to 3, and leaves 1 in the
            // bag. For 5101 it walks the bag instead.
            Assert.Equal("直接扣除：5201\n神装扣除成功：5201", Gm("FixHolyEquip2", g, 5201));
            Assert.Equal((1, 150, 3), (role.Equips.Get(5201).Amount, role.GetItemNum(15201), role.GetItemNum(8400)));
            Assert.Equal("背包遍历扣除：5101", Gm("FixHolyEquip2", g, 5101));
        }

        [Fact]
        public void ADailyChargeHeroIsReclaimedForItsPrice()
        {
            Role role = NewRole();
            string g = role.Guid;
            UnitEns grown = role.UnitContainer.Add(131, 3);
            grown.Level = 2;
            // A hero already at level 2 is not counted, so with only it the command reports no
            // hero. An awakened copy is refused by its awaken value. With awaken back at 0 that
            // copy is reclaimed for 300 of item 1002, and only the levelled hero is left.
            Assert.Equal("英雄不存在，无法回收：131", Gm("FixRoleDailyChargeHero", g, 131));
            UnitEns awoken = role.UnitContainer.Add(131, 3);
            awoken.Awaken = 2;
            Assert.Equal("英雄觉醒未初始化，无法回收：2", Gm("FixRoleDailyChargeHero", g, 131));
            awoken.Awaken = 0;
            Assert.Equal($"[{g}|]英雄回收成功", Gm("FixRoleDailyChargeHero", g, 131));
            Assert.Equal(new[] { grown }, role.UnitContainer.Values);
            Assert.Equal(300, role.GetItemNum(1002));

            role.UnitContainer.Add(140, 3);
            // Hero 140 is found but its reclaim fails, while 132 is absent.
            Assert.Equal($"[{g}|]英雄回收失败", Gm("FixRoleDailyChargeHero", g, 140));
            Assert.Equal("英雄不存在，无法回收：132", Gm("FixRoleDailyChargeHero", g, 132));
        }

        [Fact]
        public void AThroneIsStrippedToPiecesOfAnother()
        {
            Role role = NewRole();
            string g = role.Guid, who = $"[1-{g}-{role.Name}]";
            UnitEns unit = role.UnitContainer.Add(131, 3);
            unit.Throne = 7001;
            // Throne 7001 is worn by the unit at level 3 and star 2, with 7002 injected into it.
            // Fetter 1 is at level 2 and 10 of chip 17001 are held.
            ThroneEns throne = role.Thrones.Add(new ThroneEns { ClassId = 7001, Level = 3, Star = 2, Units = { unit.IID }, Inject = 7002 });
            role.Thrones.Add(new ThroneEns { ClassId = 7002, Injected = true });
            role.Profile.ThroneFetters[1] = 2;
            role.GiveBonus(17001, 10, "test");
            // A data-platform component with a recording sink captures the analytics events raised
            // during the command; it is disposed in finally so it does not outlive the test.
            var platform = EventSystem.Instance.Create<DataPlatformComponent>();
            var recorder = new CastlePeakTests.Recorder();
            platform.DA = recorder;
            string log;
            try
            {
                log = Gm("FixThrone", g, 7001, 7002);
            }
            finally
            {
                platform.Dispose();
            }
            // The command resets stars, reverses the level for coins and stones, resets the fetter
            // and returns the star chips as 30. It then moves 70 chips from 17001 to 17002.
            Assert.Contains($"{who} * 重置星级：2星\n{who} * 重生：3级  金币|1500  契约之石|15\n{who} * 重置羁绊：2级\n{who} * 还原碎片：30", log);
            Assert.EndsWith($"{who} 扣除契物碎片：17001  数量：70\n{who} 添加契物碎片：17002  数量：70\n{who} 转换契物碎片完成", log);
            // The rebirth is logged with the stars the throne had.
            Assert.Equal(2, recorder.Events.Single(e => e.Item1 == "throne_rebirth").Item2["star_before"]);
            Assert.Null(role.Thrones.Get(7001));
            Assert.False(role.Thrones.Get(7002).Injected);
            Assert.Equal((0, 0, 0), (unit.Throne, role.Profile.GetThroneFetterLevel(1), role.GetItemNum(17001)));
            // The coins, stones and converted chips all arrive in one compensation mail.
            Assert.Equal(new[] { 1001, 1500, 1085, 15, 17002, 70 }, Attach(Mails(g, "异常问题补偿").Single()));

            // An unknown source throne stops at the lookup. A 7001 that is no longer active still
            // ends with a conversion and a mail of zero chips.
            Assert.Equal($"{who} 开始转换契物：9999 -> 0\n{who} 输入契物ID错误，不存在指定的契物：9999", Gm("FixThrone", g, 9999, 0));
            Assert.EndsWith($"{who} 玩家契物未激活：7001\n{who} 转换契物碎片完成", Gm("FixThrone", g, 7001, 0));
            Assert.Equal(new[] { 17001, 0 }, Attach(Mails(g, "异常问题补偿", 2).Last()));
        }

        [Fact]
        public void EmblemsAndTheirWearersAreFixed()
        {
            Role role = NewRole();
            string g = role.Guid;
            UnitEns weak = role.UnitContainer.Add(131, 3), strong = role.UnitContainer.Add(132, 3), lost = role.UnitContainer.Add(133, 3);
            strong.Power = 20;
            // weak and strong both hold the same emblem, strong in slot 1. orphan names a wearer
            // IID that no hero has, and lost points slot 0 at emblem 999, which does not exist.
            EmblemEns worn = role.Emblems.Add(new EmblemEns { ClassId = 601, Wearers = { weak.IID } });
            EmblemEns loose = role.Emblems.Add(new EmblemEns { ClassId = 602, Skills = new[] { 1, 3, 2, 4 } });
            EmblemEns orphan = role.Emblems.Add(new EmblemEns { ClassId = 603, Wearers = { 12345 } });
            weak.SetEmblem(0, worn.IID);
            strong.SetEmblem(1, worn.IID);
            lost.SetEmblem(0, 999);

            // FixRoleEmblem replaces the skills at positions 0 and 2, so 1,3,2,4 becomes 7,3,8,4.
            // FixRoleEmblem2 rewrites all four. A worn emblem or an unknown UID is refused.
            Assert.Equal("替换成功：602", Gm("FixRoleEmblem", g, loose.IID.UID(), 7, 8));
            Assert.Equal(new[] { 7, 3, 8, 4 }, loose.Skills);
            Assert.Equal("替换成功：602", Gm("FixRoleEmblem2", g, loose.IID.UID(), 9, 1, 10, 2));
            Assert.Equal(new[] { 9, 1, 10, 2 }, loose.Skills);
            Assert.Equal("穿戴无法修改：601", Gm("FixRoleEmblem", g, worn.IID.UID(), 7, 8));
            Assert.Equal("不存在纹章：zz", Gm("FixRoleEmblem2", g, "zz", 1, 1, 1, 1));

            // The duplicate is cleared from weak, the unit with lower power, while strong keeps
            // it; lost's slot pointing at no emblem is cleared too.
            Assert.Equal($"修复玩家重复装备纹章：unit->{weak.IID} slot->0", Gm("FixRoleRepeatEmblem", g));
            Assert.Equal((0L, worn.IID, 0L), (weak.GetEmblem(0), strong.GetEmblem(1), lost.GetEmblem(0)));
            lost.SetEmblem(0, 999);
            strong.SetEmblem(0, worn.IID);
            // FixRoleErrorEmblem makes the emblem's Equiper the unit that holds it, and clears a
            // slot that points at no emblem.
            Assert.Equal("修复错误纹章成功：601\n设置错误纹章成功：133", Gm("FixRoleErrorEmblem", g));
            Assert.Equal((0L, strong.IID), (lost.GetEmblem(0), worn.Equiper));
            // An emblem whose wearer is no hero of the role is marked not equipped.
            Assert.Equal($"修复玩家英雄不存在的纹章：emblem->{orphan.IID}", Gm("FixRoleEmptyEmblem", g));
            Assert.False(orphan.IsEquip);

            // FixEmblem deletes the emblem and clears it from its wearer. An unparsable UID prints
            // nothing and deletes nothing, so two emblems remain.
            Assert.Equal("", Gm("FixEmblem", g, worn.IID.UID()));
            Assert.Null(role.Emblems.Get(worn.IID));
            Assert.Equal(0L, strong.GetEmblem(0));
            Assert.Equal("", Gm("FixEmblem", g, "-"));
            Assert.Equal(2, role.Emblems.Items.Count);
        }

        [Fact]
        public void PlayStatesAreReset()
        {
            Role role = NewRole();
            string g = role.Guid, who = $"S1-{role.Name}-{g}";
            // The tutorial is given by name. The log gives its id and whether it was finished
            // before; an unknown name is refused.
            Assert.Equal($"{who} skip tutorial success: Guide_Battle(102), wasFinished:False", Gm("SkipTutorial", g, "Guide_Battle"));
            Assert.True(role.Profile.GetTutorialFinish(102));
            Assert.Equal("Invalid tutorialId: Guide_None", Gm("SkipTutorial", g, "Guide_None"));

            var melon = new ThemeMergeBigWatermelon { Seed = 5, RunLevel = 2, RunShakePropBuyTimes = 2, RunBuoyancyPropBuyTimes = 1, JoinTimes = 3 };
            role.Themes[3206] = melon;
            // Settling a failed run drops one join and refunds the 3 prop buys (2 shake plus 1
            // buoyancy) as 60 diamonds. It also clears seed, level and shake buys. An explicit
            // refund count of 5 is rejected.
            Assert.EndsWith("join:3->2 refundPropBuyTimes:3 refundDiamond:60", Gm("FixMergeBigWatermelonFailedBalance", g));
            Assert.Equal((0L, 0, 0, 2, 60), (melon.Seed, melon.RunLevel, melon.RunShakePropBuyTimes, melon.JoinTimes, role.GetItemNum(1002)));
            Assert.Equal("Invalid MergeBigWatermelon refundPropBuyTimes: 5", Gm("FixMergeBigWatermelonFailedBalance", g, 5));
            Assert.Equal($"{who} MergeBigWatermelon run state already clean", Gm("FixMergeBigWatermelonRunState", g));
            melon.Seed = 7;
            melon.RunShakePropTimes = 1;
            // The run-state command prints each field before and after, or only a note when all
            // are already zero; an unknown theme id is reported.
            Assert.Equal($"{who} fixed MergeBigWatermelon run state theme:3206 seed:7->0 level:0->0 shake:1/0->0/0 buoyancy:0/0->0/0", Gm("FixMergeBigWatermelonRunState", g));
            Assert.Equal($"{who} MergeBigWatermelon theme not found: 1", Gm("FixMergeBigWatermelonRunState", g, 1));

            // RefreshMaze rebuilds team 49 from the Pve team and puts the maze back on floor 1
            // with no passed floors.
            role.Teams[RoleTeams.Pve] = new RoleTeam { Heroes = { 131 } };
            role.Teams[49] = new RoleTeam { Heroes = { 132 } };
            role.MazeInfo.Floor = 5;
            role.MazeInfo.Passed.Add(1);
            Assert.Equal($"占星玩法重置：{g}:{role.Name}", Gm("RefreshMaze", g));
            Assert.Equal(new[] { 131 }, role.Teams[49].Heroes);
            Assert.Equal((1, 0), (role.MazeInfo.Floor, role.MazeInfo.Passed.Count));

            // Slots hold a chip and an attached chip in pairs, so entries 0 and 1 are slot 1 and
            // entry 4 is slot 3. The three nonzero IIDs are taken off and zeroed.
            role.EngramForgeInfo.Slots[4] = new long[] { 11, 12, 0, 0, 13, 0, 0, 0 };
            Assert.Equal($"{who} 已卸载芯片队伍：teamId:4，teamType:BossActivity，数量:3，槽位1:芯片=11，槽位1:附着芯片=12，槽位3:芯片=13", Gm("TakeOffEngramForgeTeam", g, 4));
            Assert.All(role.EngramForgeInfo.Slots[4], iid => Assert.Equal(0, iid));
            // Team 1 is of type Normal and cannot be emptied this way, and team 0 is not a valid
            // id.
            Assert.StartsWith($"{who} 芯片队伍卸载失败：teamId:1，teamType:Normal", Gm("TakeOffEngramForgeTeam", g, 1));
            Assert.Equal("队伍ID无效：0", Gm("TakeOffEngramForgeTeam", g, 0));

            role.DroneContainer.Add(new DroneEns { Level = 5, BreakLevel = 2 });
            role.DroneContainer.Add(new DroneEns { Level = 3 });
            // Both drones return to level 1 and break level 0, and the cultivate drone level total
            // ends at 2.
            Assert.Equal($"重置玩家无人机等级成功：{g}:{role.Name}，数量：2", Gm("FixRoleDroneLevel", g));
            Assert.All(role.DroneContainer.Items.Values, d => Assert.Equal((1, 0), (d.Level, d.BreakLevel)));
            Assert.Equal(2, role.CultivateData.DroneLevels);
            Assert.Equal("InvalidOperationException: GameServer", As(AppType.Gate, "FixRoleDroneLevel", g));
        }

        [Fact]
        public void APushReachesTheRolesDevice()
        {
            Role role = NewRole();
            var component = SingleComponent<PushNotificationComponent>.Instance;
            IPushNotification old = component.PN;
            // The push sender is replaced for the test and restored in finally.
            component.PN = PushNotificationTests.Push();
            try
            {
                // Without a stored device token nothing is sent.
                Assert.Equal("玩家不存在推送token", Gm("SendPushNotification", role.Guid, "T", "C"));
                string token = "token-" + role.Guid;
                role.SerProfile.FirebaseToken = token;
                Assert.Equal("推送玩家成功：" + token, Gm("SendPushNotification", role.Guid, "Title", "Body"));
                var messaging = FirebaseAdmin.Messaging.FirebaseMessaging.DefaultInstance;
                // Sending is asynchronous, so the test waits for the message to appear in the
                // messaging outbox.
                Assert.True(TestEnv.WaitFor(() => messaging.Outbox.Any(m => m.Token == token)));
                var message = messaging.Outbox.Single(m => m.Token == token);
                Assert.Equal(("Title", "Body"), (message.Notification.Title, message.Notification.Body));
            }
            finally
            {
                component.PN = old;
            }
        }

        [Fact]
        public void CompensationMailsAreSent()
        {
            Role role = NewRole();
            string g = role.Guid;
            // Under app id 1 the return gift prints nothing. With app id 11 the same call mails
            // the tier-1 gift, and an unknown tier 9 fails.
            Assert.Equal("", Gm("FixReturnGift", g, 1, 5));
            App.Config.Options.AppId = 11;
            string root = ConfigHelper.ConfigRoot;
            // Repair files are read from the config root, so it is pointed at a test folder. The
            // folder holds a tab-separated file with a header, one good row, a row without a tab
            // and a row whose number does not parse.
            ConfigHelper.ConfigRoot = Path.Combine(TestEnv.LogRoot, "FixConfig");
            Directory.CreateDirectory(Path.Combine(ConfigHelper.ConfigRoot, "Other"));
            File.WriteAllText(Path.Combine(ConfigHelper.ConfigRoot, "Other/FixGloryJourney.txt"), $"guid\tnumber\r\n{g}\t7\nbad line\nx\tabc\n");
            try
            {
                Assert.Equal("11-1 发送邮件成功: 档次|1 代金券|5", Gm("FixReturnGift", g, 1, 5));
                Assert.Equal("11-1找不到指定档位，发送失败: 9", Gm("FixReturnGift", g, 9, 5));
                DData gift = Mails(g, "回归福利").Single();
                Assert.Equal(new[] { 1019, 50, 1010, 5, 1201, 10, 1950, 1, 6801, 1 }, Attach(gift));
                Assert.True(gift.QueryBoolean("important"));

                string parsed = "开始读取修复文件: Other/FixGloryJourney\n第3行格式不正确，要以tab隔开: bad line\n第4行数据解析失败: x\tabc\n成功解析文件，共1条数据";
                Assert.Equal(parsed + $"\n{{\"{g}\":7}}", Gm("GetFixFile", "Other/FixGloryJourney"));
                // Each FixGloryJourney call reads the file again. Under app id 11 an empty guid
                // sends to every entry and an unknown guid is reported. Under app id 1 only a
                // named guid sends.
                Assert.Equal(parsed + "\n11-1 修复海岛邮件发送成功: 总数量|1", Gm("FixGloryJourney", ""));
                Assert.Equal(parsed + "\n11-1 nosuch 不存在修复数量", Gm("FixGloryJourney", "nosuch"));
                Assert.StartsWith("开始读取修复文件: Other/None\n下载或解析文件异常: System.IO.FileNotFoundException", Gm("GetFixFile", "Other/None"));
                App.Config.Options.AppId = 1;
                Assert.Equal(parsed + "\n1-1 修复海岛邮件发送成功: 总数量|1", Gm("FixGloryJourney", g));
                Assert.Equal(parsed, Gm("FixGloryJourney", ""));
            }
            finally
            {
                App.Config.Options.AppId = 1;
                ConfigHelper.ConfigRoot = root;
            }
            DData[] glory = Mails(g, "海岛奇兵奖励异常补偿", 2);
            // The two sends, under app ids 11 and 1, each mailed 7 of item 1274 as type 9.
            Assert.All(glory, m => Assert.Equal(("1274,7", 9), (string.Join(",", Attach(m)), m.QueryInt("type"))));
        }

        [Fact]
        public void SuperAccountsAreCopiesOfARole()
        {
            TestEnv.SetGameNow(ThemeTests.Now);
            Role role = NewRole();
            role.GiveBonus(1002, 77, "test");
            string prefix = "gmf" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // CopyPlayer makes 2 accounts named from the prefix and ends its log with the path of
            // a file listing them.
            string log = Gm("CopyPlayer", 2, role.Name, prefix);
            Assert.StartsWith("成功生成2个高级账号，输出路径：", log);
            string[] accounts = File.ReadAllLines(log.Substring("成功生成2个高级账号，输出路径：".Length));
            // Each copy keeps the source's items and themes, registers its own name for its guid,
            // and gets a generated name rather than the source's.
            Assert.All(accounts, account =>
            {
                Assert.StartsWith(prefix, account);
                string guid = TestEnv.Run(RoleSystem.GetAccount(account)).QueryString("guid");
                Role copy = TestEnv.Run(SingleComponent<PlayerComponent>.Instance.GetOrLoad(guid.UID())).Role;
                Assert.Equal(77, copy.GetItemNum(1002));
                Assert.IsType<ThemeHeroDraw>(copy.Themes[805]);
                Assert.Equal(copy.Name, TestEnv.Run(SingleComponent<NameComponent>.Instance.GetNameByGuid(guid)));
                Assert.Matches("^指挥官[0-9]+$", copy.Name);
            });
            // A count of 0 is refused, and an unknown role name is reported.
            Assert.Equal("请填写数量", Gm("CopyPlayer", 0, role.Name));
            Assert.Equal("Can't find role with guid nosuchname", Gm("CopyPlayer", 1, "nosuchname", prefix));
            Assert.Equal("InvalidOperationException: GameServer", As(AppType.Manager, "CopyPlayer", 1, role.Name, prefix));
        }

        private static DData Exported(string log)
        {
            Assert.StartsWith("Success export battleRecord data to ", log);
            // The log ends with the path of the exported JSON file.
            return Serializer.JsonText.Deserialize<DData>(File.ReadAllText(log.Substring("Success export battleRecord data to ".Length)));
        }

        [Fact]
        public void BattleRecordsAreExportedWithoutTheirStats()
        {
            Role role = NewRole();
            string g = role.Guid;
            var records = SingleComponent<BattleRecordComponent>.Instance;
            // The team carries a Power stat and LadderInfo, so the export can be seen to keep
            // both.
            var team = new DData("team", new DData("Power", 10L), "LadderInfo", new DData("rank", 3));
            TestEnv.Run(records.Record(BattleType.Explore, role.Id, team, new DData("name", "enemy"), new DData()));

            // The group is a role's id, beyond an int.
            DData all = Exported(Gm("ExportBattleRecord", (int)BattleType.Explore, role.Id));
            Assert.Equal(new[] { "1", "2" }, all.Keys);
            DData avatar = all.QueryData("1").QueryData("r");
            // The export removes stat from each side's record but keeps team and LadderInfo. A
            // battle type with no records prints nothing.
            Assert.Equal((false, 10L), (avatar.ContainsKey("stat"), avatar.QueryData("team").QueryLong("Power")));
            Assert.True(avatar.ContainsKey("LadderInfo"));
            Assert.Equal("", Gm("ExportBattleRecord", (int)BattleType.Normal, role.Id));

            string id = all.QueryData("2").QueryString("id");
            var logs = SingleComponent<LogRecordComponent>.Instance;
            // One log points at the recorded battle by id in its last field and one at an id with
            // no record; the wait lets the asynchronous log writes land.
            logs.Record("p19", g, 0, 0, 0, 0, 0, id);
            logs.Record("p19", g, 0, 0, 0, 0, 0, "gone");
            Assert.True(TestEnv.WaitFor(() => TestEnv.Run(LogRecordComponentSystem.LoadRecordsByGuid(logs, g, "p19")).QueryData("data").Count == 2));
            // A log whose record is gone is kept as null.
            DData mine = Exported(Gm("ExportPlayerBattleRecord", (int)BattleType.Explore, "p19", g));
            Assert.Equal(new[] { "1", "2" }, mine.Keys.OrderBy(k => k));
            Assert.Null(mine["2"]);
            Assert.Equal(id, mine.QueryData("1").QueryData("baseLog").QueryString("p5"));
            // The player export keeps only team inside r.
            Assert.Equal(new[] { "team" }, mine.QueryData("1").QueryData("r").Keys);
            Assert.Equal("InvalidOperationException: GameServer", As(AppType.Manager, "ExportPlayerBattleRecord", 1, "p19", g));
        }

        [Fact]
        public void CupBattleLogsAreCleared()
        {
            Role role = NewRole();
            var names = SingleComponent<NameComponent>.Instance;
            string fought = "gmfL" + role.Guid, idle = "gmfI" + role.Guid;
            TestEnv.Run(names.SetLegionName(fought, fought));
            TestEnv.Run(names.SetLegionName(idle, idle));
            // fought has a p20 record and a version key, idle only a version key. The command
            // removes both keys of fought and leaves idle's version.
            TestEnv.Run(Redis.USER.SetAsync(fought + ":m:p20", "[]"));
            TestEnv.Run(Redis.USER.SetAsync(fought + ":m:ver", "3"));
            TestEnv.Run(Redis.USER.SetAsync(idle + ":m:ver", "3"));
            Assert.Matches(@"^\[S1-1\] 开始清空所有军团争霸的战斗记录\n\[S1-1\] 完成清空所有军团争霸的战斗记录\([1-9][0-9]*/[1-9][0-9]*\)$", Gm("FixLegionCupRecords"));
            Assert.Null(TestEnv.Run(Redis.USER.GetAsync(fought + ":m:p20")));
            Assert.Null(TestEnv.Run(Redis.USER.GetAsync(fought + ":m:ver")));
            Assert.Equal("3", TestEnv.Run(Redis.USER.GetAsync(idle + ":m:ver")));

            var logs = SingleComponent<LogRecordComponent>.Instance;
            // FixZoneCupRecords clears the role's p19 logs and keeps the p18 one.
            logs.Record("p19", role.Guid, 1);
            logs.Record("p18", role.Guid, 1);
            Assert.True(TestEnv.WaitFor(() => TestEnv.Run(LogRecordComponentSystem.LoadRecordsByGuid(logs, role.Guid, "p18")).QueryData("data").Count == 1));
            Assert.Matches(@"^\[S1-1\] 开始修复所有跨服争霸的战斗记录\n\[S1-1\] 完成修复所有跨服争霸的战斗记录\([1-9][0-9]*/[1-9][0-9]*\)$", Gm("FixZoneCupRecords"));
            Assert.Empty(TestEnv.Run(LogRecordComponentSystem.LoadRecordsByGuid(logs, role.Guid, "p19")).QueryData("data"));
            Assert.Single(TestEnv.Run(LogRecordComponentSystem.LoadRecordsByGuid(logs, role.Guid, "p18")).QueryData("data"));
        }

        [Fact]
        public void LegionsAreKeptUp()
        {
            Role role = NewRole();
            var legions = SingleComponent<LegionComponent>.Instance;
            // A legion with one member, a bargain entry and two weekly wild members is injected,
            // and removed again in finally.
            var legion = new Legion { Guid = "gmfL" + role.Guid, Name = "Lg", Level = 3, Members = { ["m1"] = new LegionMember { Guid = "m1" } } };
            legion.BargainInfo.BargainData.SetInt("m1", 2);
            legion.LegionWildRoarInfo.WeeklyMembers.AddRange(new[] { "m1", "m2" });
            legions.Legions[legion.Guid] = legion;
            try
            {
                // The bargain repair picks gift 1 or 2, sets the buy cost to that gift's
                // configured price and clears the bargain data.
                Assert.Equal("1-1 修复军团游商成功", Gm("FixLegionBargain"));
                Assert.Contains(legion.BargainInfo.GiftId, new[] { 1, 2 });
                Assert.Equal((LegionBargainConfigCategory.Instance.Get(legion.BargainInfo.GiftId).Price, 0), (legion.BargainInfo.BuyCost, legion.BargainInfo.BargainData.Count));
                Assert.Contains($"{legion.Guid}-m1\nm2", Gm("DebugWildData"));
                // The array is cast to object so params takes it as one argument, written
                // bracketed; a bare string[] would be spread as the whole argument list.
                Assert.Equal($"军团ID:{legion.Guid}   成员列表:m1\n军团不存在，guid:nosuch", Gm("DebugLegionMember", (object)new[] { legion.Guid, "nosuch" }));
                Assert.Equal("InvalidOperationException: GameServer", As(AppType.Zone, "DebugLegionMember", (object)new[] { legion.Guid }));

                // A replica with an old name is overwritten from the legion, and an unknown guid
                // fails.
                legions.Replicas[legion.Guid] = new LegionReplica { Guid = legion.Guid, Name = "Old" };
                Assert.Equal($"1-1 军团修复同步成功{legion.Guid},Lg", Gm("FixLegionReplica", legion.Guid));
                Assert.Equal("Lg", legions.Replicas[legion.Guid].Name);
                Assert.Equal("1-1 军团修复同步失败nosuch", Gm("FixLegionReplica", "nosuch"));
            }
            finally
            {
                legions.Legions.Remove(legion.Guid);
            }
        }

        [Fact]
        public void TheLadderStartsAgainWithRobots()
        {
            Role role = NewRole();
            LadderComponent ladder = LadderComponent.Instance;
            // The role is ranked after every robot and also has a rank entry, so the reset has to
            // drop it; robots holds one old robot key.
            ladder.Ranks[role.Guid] = LadderComponentSystem.RobotCount + 1;
            TestEnv.Run(Api.Rank.InsertAsync(LadderComponent.RankType, 0, 0, role.Guid, 1));
            string robots = ladder.Ranks.Keys.First(k => k != role.Guid);
            // Capture gathers Error log output during the reset; it is expected to name the first
            // team key.
            string error = TestEnv.Capture("Error", () => Assert.Equal("重置竞技场成功", Gm("ResetLadder")));
            // After the reset only a fresh set of robots remains, in memory and in the Redis hash,
            // and the rank holds nothing around the role.
            Assert.Equal(LadderComponentSystem.RobotCount, ladder.Ranks.Count);
            Assert.DoesNotContain(role.Guid, ladder.Ranks.Keys);
            Assert.DoesNotContain(robots, ladder.Ranks.Keys);
            Assert.Equal(LadderComponentSystem.RobotCount, TestEnv.Run(Redis.COMMON.LoadDDataAsync(ladder.HASH_KEY)).Count);
            Assert.Empty(TestEnv.Run(Api.Rank.QueryAroundAsync(LadderComponent.RankType, 0, role.Guid, 0, 0, 0)));
            Assert.Contains(ladder.Teams.Keys.First(), error);
            // Robots are ids of app 0: roles made in the same second beside them stay unique.
            var ids = new HashSet<long>();
            // A GenerateId(0) call is made between normal calls; the three normal ids must still
            // be distinct.
            for (int i = 0; i < 3; i++)
            {
                IdGenerater.GenerateId(0);
                ids.Add(IdGenerater.GenerateId());
            }
            Assert.Equal(3, ids.Count);
        }

        [Fact]
        public void ChatSharesAreClearedAndHiveChatEnabled()
        {
            Role role = NewRole();
            var chat = SingleComponent<ChatComponent>.Instance;
            chat.Add(1, ChatType.ShareHero, role.Guid, "hero");
            chat.Add(1, ChatType.Text, role.Guid, "hi");
            chat.Add(3, ChatType.LegionRecruit, role.Guid, "join");
            chat.Add(3, ChatType.ShareBattle, role.Guid, "battle");
            // Share and recruit entries are cleared per channel and type; the text in channel 1
            // and the battle share in channel 3 remain.
            Assert.Equal("[S1-1] 清空聊天频道[1-10]数据\n[S1-1] 清空聊天频道[1-11]数据\n[S1-1] 清空聊天频道[1-12]数据\n[S1-1] 清空聊天频道[3-13]数据", Gm("FixChatShare"));
            Assert.Equal(new[] { "hi" }, chat.Channels[1].Where(m => m.Guid == role.Guid).Select(m => m.Content));
            Assert.Equal(new[] { "battle" }, chat.Channels[3].Where(m => m.Guid == role.Guid).Select(m => m.Content));

            // Without a hive component the command reports it missing.
            SingleComponent<HiveDataComponent>.Instance?.Dispose();
            Assert.Equal("聊天组件不存在", Gm("EnableHiveChatApi"));
            var hive = EventSystem.Instance.Create<HiveDataComponent>();
            List<ChatApiConfig> apis = App.Config.HiveChat;
            // Two chat APIs are configured; the first becomes ClcsApi and the second CadsApi, and
            // the config is restored in finally.
            App.Config.HiveChat = new List<ChatApiConfig> { new ChatApiConfig { Url = "http://127.0.0.1:1/clcs", AppId = "a", AppSecret = "0123456789abcdef" }, new ChatApiConfig { Url = "http://127.0.0.1:1/cads", AppId = "b", AppSecret = "fedcba9876543210" } };
            try
            {
                Assert.Equal("[S1-1] 开启聊天API成功", Gm("EnableHiveChatApi"));
                Assert.Equal(("http://127.0.0.1:1/clcs", "http://127.0.0.1:1/cads"), (hive.ClcsApi.Url, hive.CadsApi.Url));
            }
            finally
            {
                App.Config.HiveChat = apis;
                hive.Dispose();
            }
        }

        [Fact]
        public void RoleAnalysisGoesThroughWebAdmin()
        {
            // A fresh request id drives the export through start, cancel and resume. Once resumed,
            // its status reads done with both roles, and a further cancel is refused.
            string request = Guid.NewGuid().ToString("N");
            DData started = Serializer.JsonText.Deserialize<DData>(Gm("GetRoleAnalysisFiles", (object)new[] { "r1", "r2" }, request));
            Assert.Equal((0, request, 2), (started.QueryInt("code"), started.QueryData("data").QueryString("requestId"), started.QueryData("data").QueryInt("total")));
            Assert.Equal("cancelled", Serializer.JsonText.Deserialize<DData>(Gm("CancelRoleAnalysisExport", request)).QueryData("data").QueryString("state"));
            Assert.Equal("running", Serializer.JsonText.Deserialize<DData>(Gm("ResumeRoleAnalysisExport", request)).QueryData("data").QueryString("state"));
            DData status = Serializer.JsonText.Deserialize<DData>(Gm("GetRoleAnalysisExportStatus", request)).QueryData("data");
            Assert.Equal(("done", 2), (status.QueryString("state"), status.QueryInt("done")));
            Assert.Contains("request is done", Gm("CancelRoleAnalysisExport", request));
            // A single role gives a total of 1, and an unknown rank type 9 is reported.
            Assert.Equal(1, Serializer.JsonText.Deserialize<DData>(Gm("GetRoleAnalysisFile", "r3")).QueryData("data").QueryInt("total"));
            Assert.Contains("\"maxWorkers\"", Gm("GetRoleAnalysisCapabilities"));
            Assert.StartsWith("{\"code\":0", Gm("GetRoleAnalysisOrderPage", "r1"));
            Assert.StartsWith("{\"code\":0", Gm("GetRoleAnalysisRankTop", 1, 1));
            Assert.Contains("unknown rank type 9", Gm("GetRoleAnalysisRankTop", 9, 1));
            // These analysis commands run only on the manager server.
            Assert.Equal("InvalidOperationException: ManagerServer", As(AppType.Game, "GetRoleAnalysisCapabilities"));
        }
    }
}
