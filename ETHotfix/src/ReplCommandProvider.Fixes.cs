/*
 * REPL console commands that repair or inspect live game data. Each command checks its arguments
 * and prints to the execution context; most per-role fixes pass a guid, a callback on the loaded
 * role and a label to RUN. The bulk commands sweep every legion, role or guild record. Export
 * commands gather battle records into a DData and write it as JSON under the log folder.
 * Return-gift and Glory Journey fixes build attachment arrays and post personal mails; the Glory
 * Journey fix takes its counts from a tab-separated file parsed by GetFixFile.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ETModel;
using NLog;

namespace ETHotfix
{
    public partial class ReplCommandProvider: AReplCommandProvider
    {
		/// <summary>
		/// The overloads of RankBalanceTheme only fill in defaults: threshold becomes 0, string
		/// times go through Time(), and the target is the current App.DistId. All of them end in
		/// the six-argument RankBalanceThemeTo.
		/// </summary>
		public ETTask RankBalanceTheme(AReplCommandProvider.ExecutionContext context, int themeId, long rankDate, long bonusTime) => RankBalanceTheme(context, themeId, rankDate, bonusTime, 0);
		public ETTask RankBalanceTheme(AReplCommandProvider.ExecutionContext context, int themeId, string rankDate, string bonusTime, int threshold) => RankBalanceTheme(context, themeId, Time(rankDate), Time(bonusTime), threshold);
		public ETTask RankBalanceTheme(AReplCommandProvider.ExecutionContext context, int themeId, string rankDate, string bonusTime) => RankBalanceTheme(context, themeId, Time(rankDate), Time(bonusTime), 0);
		public ETTask RankBalanceTheme(AReplCommandProvider.ExecutionContext context, int themeId, long rankDate, long bonusTime, int threshold) => RankBalanceThemeTo(context, App.DistId, themeId, rankDate, bonusTime, threshold);
		/// <summary>
		/// Settles a theme ranking for a given dist. It returns after printing a message if the
		/// dist or the theme config is missing. The settlement runs only in a ZoneTools app and
		/// only for zone rank types; any other case just prints that zone settlement is required.
		/// </summary>
		public async ETTask RankBalanceThemeTo(AReplCommandProvider.ExecutionContext context, int distId, int themeId, long rankDate, long bonusTime, int threshold)
		{
			GameServerConfig game = App.Config.CrossServer.GetDist(distId);
			if (game == null)
			{
				context.Print($"指定游戏服 [{distId}] 不存在");
				return;
			}

			var config = ThemesConfigCategory.Instance.Get(themeId);
			if (config == null)
			{
				context.Print($"指定活动类型 [{themeId}] 不存在");
				return;
			}

			if (AppTypeHelper.Is(App.AppType, AppType.ZoneTools) && RankConfig.IsZoneRank(config.Theme.RankType))
			{
				await ZoneThemeComponentSystem.BalanceRank(SingleComponent<ZoneThemeComponent>.Instance, distId, themeId, rankDate, bonusTime, threshold);
				// Both times are printed in yyyyMMddHHmmss form, so the operator can check which
				// rank and bonus moments were used.
				context.Print($"完成结算指定区组[{game.Name}-{distId}]活动排行[{config.Id}-{config.Name}]奖励[{FormatTime(rankDate, "yyyyMMddHHmmss")}-{FormatTime(bonusTime, "yyyyMMddHHmmss")}]");
			}
			else
			{
				context.Print($"活动[{themeId}-{config.Name}]排行结算仅支持战区结算");
			}
		}
		/// <summary>
		/// These RankBalanceThemeTo overloads mirror the ones above, but take an explicit distId.
		/// </summary>
		public ETTask RankBalanceThemeTo(AReplCommandProvider.ExecutionContext context, int distId, int themeId, long rankDate, long bonusTime) => RankBalanceThemeTo(context, distId, themeId, rankDate, bonusTime, 0);
		public ETTask RankBalanceThemeTo(AReplCommandProvider.ExecutionContext context, int distId, int themeId, string rankDate, string bonusTime, int threshold) => RankBalanceThemeTo(context, distId, themeId, Time(rankDate), Time(bonusTime), threshold);
		public ETTask RankBalanceThemeTo(AReplCommandProvider.ExecutionContext context, int distId, int themeId, string rankDate, string bonusTime) => RankBalanceThemeTo(context, distId, themeId, Time(rankDate), Time(bonusTime), 0);
		#region 命运竞技
		/// <summary>
		/// Runs the destiny arena cup repair on the zone component. The component's messages go
		/// back to the console through the callback.
		/// </summary>
		public async ETTask FixDestinyArenaCup(AReplCommandProvider.ExecutionContext context)
		{
			var component = SingleComponent<ZoneDestinyArenaCupComponent>.Instance;
			if (component == null)
			{
				context.Print("当前服务器不在跨服节点或跨服组件未初始化");
				return;
			}
			await ZoneDestinyArenaCupComponentSystem.FixDestinyArenaCup(component, msg => context.Print(msg));
		}
		#endregion
		
		/// <summary>
		/// Checks guid, tutorialId and TutorialMgr in that order. GetTypeKey must return a positive
		/// key, so 0 or a negative value is rejected before any role is touched. The resolved key
		/// is then passed to the per-role SkipTutorial overload through RUN.
		/// </summary>
		public async ETTask SkipTutorial(AReplCommandProvider.ExecutionContext context, string guid, string tutorialId)
		{
			if (string.IsNullOrEmpty(guid))
			{
				context.Print("guid is empty");
				return;
			}

			if (string.IsNullOrEmpty(tutorialId))
			{
				context.Print("tutorialId is empty");
				return;
			}

			if (TutorialMgr.Instance == null)
			{
				context.Print("TutorialMgr is null");
				return;
			}
			int tutorialKey = TutorialMgr.Instance.GetTypeKey(tutorialId);
			if (tutorialKey <= 0)
			{
				context.Print("Invalid tutorialId: " + tutorialId);
				return;
			}

			await RUN(context, guid, r => SkipTutorial(context, r, tutorialId, tutorialKey), "SkipTutorial");
		}

        public void Example(AReplCommandProvider.ExecutionContext context, string @string, long @long, int @int, bool @bool = true)
        {
            context.Print($"This is a {nameof(Example)}, with args: {@string}, {@long}, {@int}, {@bool}");
        }

        /// <summary>
        /// Shows an int array parameter. The array is printed whole by the Print overload.
        /// </summary>
        public void ExampleArray(AReplCommandProvider.ExecutionContext context, int[] array)
        {
            context.Print($"This is a ExampleArray, with args:");
            context.Print(array);
        }

        /// <summary>
        /// Shows a DData parameter, printed as is.
        /// </summary>
        public void ExampleDData(AReplCommandProvider.ExecutionContext context, DData data)
        {
            context.Print($"This is a ExampleDData, with args:");
            context.Print(data);
        }

		/// <summary>
		/// Creates up to num accounts with the given prefix and copies the role found by copyName
		/// onto each new role. The copied roles are named 指挥官 plus a value from NameComponent. The
		/// account list is written to a file only when at least one account exists.
		/// </summary>
		public async ETTask CopyPlayer(AReplCommandProvider.ExecutionContext context, int num, string copyName, string prefix = "sa")
		{
			if (num <= 0)
			{
				context.Print("请填写数量");
				return;
			}

			AssertG();

			HashSet<string> accounts = new HashSet<string>();

			// copyName is tried first as a role name. If the lookup gives null, copyName itself is
			// used as the guid.
			var guid = await NameComponentSystem.GetGuidByName(SingleComponent<NameComponent>.Instance, copyName);
			Player player = await SingleComponent<PlayerComponent>.Instance.GetOrLoad(RadixHelper.UID(guid ?? copyName));
			if (player == null)
			{
				context.Print("Can't find role with guid " + copyName);
			}
			else
			{
				// The accounts and roles sets drop duplicates, so repeated creation calls can only
				// grow each set with new entries.
				HashSet<string> roles = new HashSet<string>();

				// At most five rounds, each asking only for the shortfall. Example: num 10, with 7
				// accounts made in round one, asks for 3 in round two; at 10 the loop stops early.
				for (int i = 0; i < 5; i++)
				{
					int shortfall = num - accounts.Count;
					if (shortfall <= 0)
					{
						break;
					}

					await CreateSuperAccount(accounts, roles, shortfall, prefix);
				}

				int count = accounts.Count;

				if (count > 0)
				{
					int nameIndex = 0;

					// One name value is drawn per created account and consumed in the order the
					// roles set is enumerated.
					List<int> nameValues = NameComponentSystem.GetValues(SingleComponent<NameComponent>.Instance, count);

					// The copies are added to one MultiTask and awaited together, not one after
					// another.
					using (MultiTask task = MultiTask.Create())
					{
						foreach (var roleGuid in roles)
						{
							string roleName = $"指挥官{nameValues[nameIndex++]}";
							task.Add(RoleSystem.CopyRole(player, roleGuid, roleName));
						}

						await task.Run();
					}

					// Recycling comes only after every copy has finished, because all of them read
					// from the source player.
					player.RecycleIfInactive();
				}
			}

			// accounts can only be non-empty when the source role was found, so a failed lookup
			// never writes a file.
			if (accounts.Count > 0)
			{
				string file = App.Options.GetAccountFile("super_" + DateMgr.Game.NowFormat + ".txt");
				await File.WriteAllTextAsync(file, string.Join('\n', accounts));
				context.Print($"成功生成{accounts.Count}个高级账号，输出路径：{file}");
			}
		}

		/// <summary>
		/// Loads a battle record list for a type and group. It fetches the detail of every entry in
		/// its "p" array (power true) and then its "t" array (power false), and writes all details
		/// to one JSON file.
		/// </summary>
		public async ETTask ExportBattleRecord(AReplCommandProvider.ExecutionContext context,
			int battleType, long group)
		{
			AssertG();
			var args = new DData
			{
				["type"] = battleType,
				["group"] = group,
			};
			var records = await BattleRecordSystem.CMD_LOAD_BATTLE_RECORD(SingleComponent<BattleRecordComponent>.Instance, args);
			// A null or empty list returns without a message or a file.
			if (records == null || records.Count <= 0)
			{
				return;
			}

			// newArgs is reused across every query, and id and power are overwritten each time.
			// This works because each query is awaited before the next change.
			var newArgs = new DData();
			newArgs.SetInt("type", battleType);
			newArgs.SetLong("group", group);
			var db = new DData();
			// dbIndex keeps counting across both arrays. Example: 2 "p" entries and 1 "t" entry
			// give keys "1", "2", "3".
			int dbIndex = 1;
			DData[] dataArray;
			dataArray = records.QueryDataArray("p");
			if (dataArray != null)
			{
				foreach (DData data in dataArray)
				{
					string id = data.QueryString("id");
					newArgs.SetString("id", id);
					newArgs.SetBoolean("power", true);
					var details = await BattleRecordSystem.CMD_QUERY_BATTLE_RECORD(SingleComponent<BattleRecordComponent>.Instance, null,newArgs);
					if (details != null)
					{
						DData detail = null;
						// A detail comes either as a DData under "d" or as bytes under "b". With
						// neither, detail stays null and a null entry is still stored.
						if (details.ContainsKey("d"))
						{
							detail = details.QueryData("d");
						}
						else
						{
							byte[] detailBytes = details.QueryByteArray("b");
							detail = detailBytes == null ? null : DData.FromBytes(detailBytes);
						}

						var avatar = detail?.QueryData("r");
						// The "stat" part of the "r" data is removed from the export when present.
						avatar?.Remove("stat");
						db.SetData((dbIndex++).ToString(), detail);
					}
				}
			}

			dataArray = records.QueryDataArray("t");
			if (dataArray != null)
			{
				foreach (DData data in dataArray)
				{
					string id = data.QueryString("id");
					newArgs.SetString("id", id);
					newArgs.SetBoolean("power", false);
					var details = await BattleRecordSystem.CMD_QUERY_BATTLE_RECORD(SingleComponent<BattleRecordComponent>.Instance, null, newArgs);
					if (details != null)
					{
						DData detail = null;
						if (details.ContainsKey("d"))
						{
							detail = details.QueryData("d");
						}
						else
						{
							byte[] detailBytes = details.QueryByteArray("b");
							detail = detailBytes == null ? null : DData.FromBytes(detailBytes);
						}

						var avatar = detail?.QueryData("r");
						avatar?.Remove("stat");
						db.SetData((dbIndex++).ToString(), detail);
					}
				}
			}

			// The Error folder is created first so that the file write below has a directory to
			// write into.
			string dir = App.Options.GetLogFile("Error");
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			string file = App.Options.GetLogFile($"Error/BattleRecord_{battleType}-{group}_{DateMgr.Game.NowFormat}.txt");
			await File.WriteAllTextAsync(file, Serializer.JsonText.Serialize(db, true));
			context.Print($"Success export battleRecord data to {file}");
		}

		/// <summary>
		/// Exports the battles listed in a role's log records of logType. Each log entry's "p5"
		/// value is used as the battle id, and the role's UID is the group. Each detail keeps the
		/// log entry under "baseLog" and is stored under the log entry's own key.
		/// </summary>
		public async ETTask ExportPlayerBattleRecord(AReplCommandProvider.ExecutionContext context,
			int battleType, string logType, string guid)
		{
			AssertG();
			DData roleData = await LogRecordComponentSystem.LoadRecordsByGuid(SingleComponent<LogRecordComponent>.Instance, guid, logType);
			if (roleData == null || roleData.Count <= 0)
			{
				return;
			}

			var newArgs = new DData();
			newArgs.SetInt("type", battleType);
			newArgs.SetLong("group", RadixHelper.UID(guid));
			var db = new DData();
			var data = roleData.QueryData("data");
			if (data != null)
			{
				// Entries of data are expected to be DData, since logEntry is read without a null
				// check.
				foreach (KeyValuePair<string, object> kv in data)
				{
					var logEntry = kv.Value as DData;
					string id = logEntry.QueryString("p5");
					newArgs.SetString("id", id);
					newArgs.SetBoolean("power", false);
					var details = await BattleRecordSystem.CMD_QUERY_BATTLE_RECORD(SingleComponent<BattleRecordComponent>.Instance, null, newArgs);
					if (details != null)
					{
						DData detail = null;
						if (details.ContainsKey("d"))
						{
							detail = details.QueryData("d");
						}
						else
						{
							byte[] detailBytes = details.QueryByteArray("b");
							detail = detailBytes == null ? null : DData.FromBytes(detailBytes);
						}

						var avatar = detail?.QueryData("r");
						avatar?.Remove("stat");
						// Besides "stat", this export also drops "LadderInfo" from the "r" data.
						avatar?.Remove("LadderInfo");
						detail?.SetData("baseLog", logEntry);
						db.SetData(kv.Key, detail);
					}
				}
			}

			string dir = App.Options.GetLogFile("Error");
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			string file = App.Options.GetLogFile($"Error/PlayerBattleRecord_{guid}_{battleType}-{logType}_{DateMgr.Game.NowFormat}.txt");
			await File.WriteAllTextAsync(file, Serializer.JsonText.Serialize(db, true));
			context.Print($"Success export battleRecord data to {file}");
		}

		/// <summary>
		/// Rejects a zero or negative amount, then hands the role fix to FixCostItem through RUN.
		/// price defaults to 0 and currency to 1002.
		/// </summary>
		public async ETTask RollbackItem(AReplCommandProvider.ExecutionContext context, string guid, int classId, int amount, int price = 0, int currency = 1002)
		{
			if (amount <= 0)
			{
				context.Print($"回退{guid}的{classId}道具时，输入数量不正确：{amount}");
				return;
			}

			await RUN(context, guid, r => FixCostItem(context, r, classId, amount, currency, price), "RollbackItem");
		}

		/// <summary>
		/// Same amount check, then FixBonusItem through RUN; magicType defaults to 0.
		/// </summary>
		public async ETTask GiveBonus(AReplCommandProvider.ExecutionContext context, string guid, int classId, int amount, int magicType = 0)
		{
			if (amount <= 0)
			{
				context.Print($"补偿{guid}的{classId}道具时，输入数量不正确：{amount}");
				return;
			}

			await RUN(context, guid, r => FixBonusItem(context, r, classId, amount, magicType: magicType), "GiveBonus");
		}

		/// <summary>
		/// Same amount check, then FixCostBag through RUN. checkNum is passed through as given,
		/// true by default.
		/// </summary>
		public async ETTask CostItem(AReplCommandProvider.ExecutionContext context, string guid, int classId, int amount, bool checkNum = true)
		{
			if (amount <= 0)
			{
				context.Print($"扣除{guid}的{classId}道具时，输入数量不正确：{amount}");
				return;
			}

			await RUN(context, guid, r => FixCostBag(context, r, classId, amount, checkNum), "RUN");
		}
		
		/// <summary>
		/// The wrappers below do no checks of their own. Each only binds its arguments into a RUN
		/// callback with its own label.
		/// </summary>
		public async ETTask FixShopLimit(AReplCommandProvider.ExecutionContext context, string guid, int item, int amount)
		{
			await RUN(context, guid, r => DoFixItems(r, item, amount), "FixShopLimit");
		}

		public async ETTask AddDiamond(AReplCommandProvider.ExecutionContext context, string guid, int amount)
		{
			await RUN(context, guid, r => DoAddDiamond(r, amount), "AddDiamondEx");
		}

		public async ETTask FixItem(AReplCommandProvider.ExecutionContext context, string guid, int item, int amount)
		{
			await RUN(context, guid, r => DoSubItems(context, r, item, amount), "FixItemEx");
		}

		public async ETTask FixEmblem(AReplCommandProvider.ExecutionContext context, string guid, string uid)
		{
			await RUN(context, guid, r => DoRemoveEmblem(r, uid), "FixEmblemEx");
		}

		/// <summary>
		/// Does nothing unless App.AppId is 11. It builds an attachment value list for the given
		/// level, adds voucher values in front when voucher is positive, and posts one important
		/// personal mail to guid.
		/// </summary>
		public async ETTask FixReturnGift(AReplCommandProvider.ExecutionContext context, string guid, int level, int voucher)
		{
			if (App.AppId != 11)
			{
				return;
			}
			List<int> list = new List<int>();
			if (voucher > 0)
			{
				list.Add(1019);
				// The voucher adds four values. Example: voucher 3 appends 1019, 30, 1010, 3.
				list.Add(voucher * 10);
				list.Add(1010);
				list.Add(voucher);
			}

			switch (level)
			{
				case 1:
					list.AddRange(new[] { 1201, 10, 1950, 1, 6801, 1 });
					break;
				case 2:
					list.AddRange(new[] { 1201, 15, 1951, 1, 6802, 1 });
					break;
				case 3:
					list.AddRange(new[] { 1201, 20, 1952, 1, 6803, 1 });
					break;
				case 4:
					list.AddRange(new[] { 1201, 40, 1952, 2, 6804, 1 });
					break;
				// An unknown level clears the list, including any voucher values. So even a
				// positive voucher ends in the failure message below.
				default:
					list.Clear();
					break;
			}

			if (list.Count <= 0)
			{
				context.Print($"{App.AppId}-{App.DistId}找不到指定档位，发送失败: {level}");
				return;
			}

			// The int array is turned into the attachment form by Export before it is attached.
			var bonus = list.ToArray().Export();
			Mail mail = Mail.Personal.Create("回归福利", "感谢您在游戏经历了更换发行公司后对《进击的堡垒》这款产品的不离不弃。这是您的回归福利，请查收！")
				.SetAttach(bonus, "管理员")
				.SetImportant();
			MailComponentSystem.Post(mail, guid);

			context.Print($"{App.AppId}-{App.DistId} 发送邮件成功: 档次|{level} 代金券|{voucher}");
		}

		// 海岛奇兵修复
		public async ETTask FixGloryJourney(AReplCommandProvider.ExecutionContext context, string guid)
		{
			// Reads role counts from the fix file. Nothing is sent when the file is missing, empty
			// or has no valid rows.
			var data = GetFixFile(context, "Other/FixGloryJourney");
			if (data == null || data.Count <= 0)
			{
				return;
			}

			List<string> roles = new List<string>();
			// With a guid, only that role is mailed, and it must appear in the file. With an empty
			// guid, every role in the file is mailed, but only when App.AppId is 11.
			if (!string.IsNullOrEmpty(guid))
			{
				if (!data.ContainsKey(guid))
				{
					context.Print($"{App.AppId}-{App.DistId} {guid} 不存在修复数量");
					return;
				}
				roles.Add(guid);
			}
			else
			{
				if (App.AppId != 11)
				{
					return;
				}
				roles.AddRange(data.Keys);
			}
			int result = 0;
			for (int i = 0; i < roles.Count; i++)
			{
				string role = roles[i];
				// A role without a parsed count is reported and skipped, so result counts only the
				// mails actually posted.
				if (!data.TryGetValue(role, out int num))
				{
					context.Print($"{App.AppId}-{App.DistId} {guid} 不存在");
					continue;
				}

				Mail mail = Mail.Personal.Create("海岛奇兵奖励异常补偿"
				, $"我们已在上一次的更新中修复了海岛奇兵玩法通过自动碾压功能获取奖励异常的问题，对于此次问题带来的不便，我们深感愧疚，向您致以诚挚的歉意。\n<color=#00000000>空格</color>现针对异常期间获取的夺宝币奖励差值进行补发，并且为方便大家的兑换，我们对海岛商店部分商品的限购次数进行了提升，请及时查收兑换，感谢您的理解和支持！")
					.SetAttach(new int[] { 1274, num }.Export(), "GM")
					.SetType(9);

				MailComponentSystem.Post(mail, role);
				result++;
			}
			context.Print($"{App.AppId}-{App.DistId} 修复海岛邮件发送成功: 总数量|{result}");
		}

		/// <summary>
		/// Parses tab-separated lines into a map from the first column to the integer in the
		/// second. Parsing starts at index fromLine, so by default the first line is skipped.
		/// Errors are printed rather than thrown, and the map built so far is always returned.
		/// </summary>
		public Dictionary<string, int> GetFixFile(AReplCommandProvider.ExecutionContext context, string filePath, int fromLine = 1)
		{
			var result = new Dictionary<string, int>();
			try
			{
				// 读取文件
				context.Print("开始读取修复文件: " + filePath);
				string content = ConfigHelper.GetText(filePath);
				if (string.IsNullOrEmpty(content))
				{
					context.Print("读取文件为空: " + filePath);
					return result;
				}
				// Blank lines are dropped by this split. So the i + 1 shown in messages counts
				// non-empty lines, not raw file lines.
				string[] lines = content.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
				// A file with only one non-empty line returns empty, even when fromLine is 0.
				if (lines.Length <= 1)
				{
					context.Print("文件没有数据行: " + filePath);
					return result;
				}
				for (int i = fromLine; i < lines.Length; i++)
				{
					string line = lines[i].Trim();
					if (string.IsNullOrEmpty(line))
					{
						continue;
					}
					string[] parts = line.Split('\t');
					if (parts.Length < 2)
					{
						context.Print($"第{i + 1}行格式不正确，要以tab隔开: {line}");
						continue;
					}
					string id = parts[0].Trim();
					if (int.TryParse(parts[1].Trim(), out int number))
					{
						// A repeated id keeps its last value. Example: rows "a\t5" then "a\t7"
						// leave a = 7.
						result[id] = number;
					}
					else
					{
						context.Print($"第{i + 1}行数据解析失败: {line}");
					}
				}
				context.Print($"成功解析文件，共{result.Count}条数据");
				return result;
			}
			catch (System.Exception e)
			{
				context.Print($"下载或解析文件异常: {e}");
				return result;
			}
		}

		/// <summary>
		/// The theme id defaults to MergeBigWatermelonThemeConfigId. The repair itself is done per
		/// role through RUN.
		/// </summary>
		public async ETTask FixMergeBigWatermelonRunState(AReplCommandProvider.ExecutionContext context, string guid, int themeId = MergeBigWatermelonThemeConfigId)
		{
			await RUN(context, guid, r => DoFixThemeMergeBigWatermelon(context, r, themeId), "FixMergeBigWatermelonRunState");
		}

		public async ETTask FixMergeBigWatermelonFailedBalance(AReplCommandProvider.ExecutionContext context, string guid, int refundPropBuyTimes = -1, int themeId = MergeBigWatermelonThemeConfigId,
		bool restoreJoinTimes = true)
		{
			// The allowed range is -1 up to twice the prop buy limit. Example: a limit of 3
			// accepts -1 through 6, and any other value is rejected before RUN.
			int maxPropBuyTimes = ThemeComponentSystem.GetMergeBigWatermelonPropBuyLimit() * 2;
			if (refundPropBuyTimes < -1 || refundPropBuyTimes > maxPropBuyTimes)
			{
				context.Print($"Invalid MergeBigWatermelon refundPropBuyTimes: {refundPropBuyTimes}");
				return;
			}
			await RUN(context, guid, r => DoFixThemeMergeBigWatermelonFailureBalance(context, r, refundPropBuyTimes, themeId, restoreJoinTimes), "FixMergeBigWatermelonFailedBalance");
		}

		/// <summary>
		/// Clears channel 1 for every share chat type, then clears LegionRecruit on channel 3.
		/// </summary>
		public void FixChatShare(AReplCommandProvider.ExecutionContext context)
		{
			var shareTypes = ChatType.GetShareType();
            foreach (int shareType in shareTypes)
            {
				ClearChatType(context, 1, shareType);
            }
			ClearChatType(context, 3, ChatType.LegionRecruit);
		}

		/// <summary>
		/// For every legion, picks a random bargain gift allowed at its level, sets the buy cost
		/// from that gift's config, and leaves BargainData empty.
		/// </summary>
		public void FixLegionBargain(AReplCommandProvider.ExecutionContext context)
        {
			var all = LegionSystem.GetAll(SingleComponent<LegionComponent>.Instance);
			foreach (var legion in all)
            {
				var keys = LegionBargainConfigCategory.Instance.GetKeysByLevel(legion.Level);
				// 选当前等级可以卖的
				legion.BargainInfo.GiftId = RandomX.I.Select(keys);
				// A pick of 0 falls back to gift 1 and logs an error, so the config lookup below
				// still gets an id.
				if (legion.BargainInfo.GiftId == 0)
                {
					legion.BargainInfo.GiftId = 1;
					Log.Error($"随机错误id，等级{legion.Level}");
                }

				var config = LegionBargainConfigCategory.Instance.Get(legion.BargainInfo.GiftId);
				legion.BargainInfo.BuyCost = config.Price;

				if (legion.BargainInfo.BargainData == null)
                {
					legion.BargainInfo.BargainData = new DData();
                }
                else
                {
					legion.BargainInfo.BargainData.Clear();
					legion.BargainInfo.BargainData = legion.BargainInfo.BargainData;
                }
            }

			context.Print($"{App.AppId}-{App.DistId} 修复军团游商成功");
		}

		/// <summary>
		/// Prints every legion with weekly wild members as its guid, a dash, and then the members
		/// one per line.
		/// </summary>
		public void DebugWildData(AReplCommandProvider.ExecutionContext context)
        {
			var legions = SingleComponent<LegionComponent>.Instance.Legions;

			foreach (var legion in legions.Values)
            {
				if (legion.LegionWildRoarInfo.WeeklyMembers != null && legion.LegionWildRoarInfo.WeeklyMembers.Count > 0)
                {
					string result = string.Empty;
					foreach (var member in legion.LegionWildRoarInfo.WeeklyMembers)
                    {
						result += member + "\n";
					}
					context.Print(legion.Guid + "-" + result);
                }
            }
        }

		public async ETTask FixHolyEquip(AReplCommandProvider.ExecutionContext context, string guid, string eqUid)
		{
			await RUN(context, guid, r => DoDecomposeEquipGod(context, r, eqUid), "FixHolyEquipFun");
		}

		public async ETTask FixHolyEquip2(AReplCommandProvider.ExecutionContext context, string guid, int classId)
		{
			await RUN(context, guid, r => DoDecomposeEquipGod(context, r, classId), "FixHolyEquipFun");
		}
		
		/// <summary>
		/// The cached replica is removed before the async get, so the message reports what
		/// GetReplicaAsync returns once that entry is gone.
		/// </summary>
		public async ETTask FixLegionReplica(AReplCommandProvider.ExecutionContext context, string guid)
        {
			LegionSystem.RemoveReplica(SingleComponent<LegionComponent>.Instance, guid);
			LegionReplica replica = await LegionSystem.GetReplicaAsync(SingleComponent<LegionComponent>.Instance, guid);
			if (replica != null)
            {
				context.Print($"{App.AppId}-{App.DistId} 军团修复同步成功{replica.Guid},{replica.Name}");
            }
            else
            {
				context.Print($"{App.AppId}-{App.DistId} 军团修复同步失败{guid}");
            }

        }

		public async ETTask FixRoleDailyChargeHero(AReplCommandProvider.ExecutionContext context, string guid, int classId)
		{
			await RUN(context, guid, r => DoReclaimHeroOrange(context, r, classId), "FixRoleDailyChargeHero");
		}
		
		public async ETTask FixRoleEmblem(AReplCommandProvider.ExecutionContext context, string guid, string iid, int lSkill, int rSkill)
		{
			await RUN(context, guid, r => DoModifyEmblem(context, r, iid, lSkill, rSkill), "FixRoleEmblem");
		}
		
		public async ETTask FixRoleEmblem2(AReplCommandProvider.ExecutionContext context, string guid, string iid, int lSkill, int lLevel, int rSkill, int rLevel)
		{
			await RUN(context, guid, r => DoModifyEmblem(context, r, iid, lSkill, lLevel, rSkill, rLevel), "FixRoleEmblem2");
		}

		public async ETTask FixThrone(AReplCommandProvider.ExecutionContext context, string guid, int from, int to)
		{
			await RUN(context, guid, r => ConvertThrone(context, r, from, to), "FixThroneFun");
		}

		public async ETTask RefreshMaze(AReplCommandProvider.ExecutionContext context, string guid)
		{
			await RUN(context, guid, r => InternalReloadRoleTask(r, context), "RefreshMazeEx");
		}
		
		public async ETTask FixRoleErrorEmblem(AReplCommandProvider.ExecutionContext context, string guid)
		{
			await RUN(context, guid, r => FixEmblemEquiper(context, r), "FixRoleErrorEmblem");
		}
		
		public async ETTask FixRoleRepeatEmblem(AReplCommandProvider.ExecutionContext context, string guid)
		{
			await RUN(context, guid, r => FixDuplicateEmblems(context, r), "FixRoleRepeatEmblem");
		}
		
		public async ETTask FixRoleEmptyEmblem(AReplCommandProvider.ExecutionContext context, string guid)
		{
			await RUN(context, guid, r => FixOrphanEmblems(context, r), "FixRoleEmptyEmblem");
		}

		/// <summary>
		/// Deletes the "m:p20" key of every legion. The "m:ver" key is deleted only when the first
		/// removal reports success, and count tallies those successes out of total.
		/// </summary>
		public async ETTask FixLegionCupRecords(AReplCommandProvider.ExecutionContext context)
		{
			context.Print($"[{App.Name}-{App.DistId}] 开始清空所有军团争霸的战斗记录");
			int count = 0, total = 0;
			var guids = await NameComponentSystem.GetAllLegionGuids(SingleComponent<NameComponent>.Instance);
			if (guids != null)
			{
				total = guids.Length;
				foreach (string guid in guids)
				{
					var ret = await Redis.USER.RemoveKeyAsync(RedisConst.GenerateKey(guid, "m:p20"));
					if (ret)
					{
						count++;
						await Redis.USER.RemoveKeyAsync(RedisConst.GenerateKey(guid, "m:ver"));
					}
				}
			}
			context.Print($"[{App.Name}-{App.DistId}] 完成清空所有军团争霸的战斗记录({count}/{total})");
		}

		/// <summary>
		/// Runs the "p19" log cleanup for every role and reports how many cleanups returned true
		/// out of all roles.
		/// </summary>
		public async ETTask FixZoneCupRecords(AReplCommandProvider.ExecutionContext context)
		{
			context.Print($"[{App.Name}-{App.DistId}] 开始修复所有跨服争霸的战斗记录");
			int count = 0, total = 0;
			var guids = await NameComponentSystem.GetAllRoleGuids(SingleComponent<NameComponent>.Instance);
			if (guids != null)
			{
				total = guids.Length;
				foreach (string guid in guids)
				{
					var ret = await LogRecordComponentSystem.CleanupAsync(SingleComponent<LogRecordComponent>.Instance, "p19", guid);
					if (ret)
					{
						count++;
					}
				}
			}
			context.Print($"[{App.Name}-{App.DistId}] 完成修复所有跨服争霸的战斗记录({count}/{total})");
		}
		/// <summary>
		/// Only acts when the HiveDataComponent exists, then initializes its chat APIs.
		/// </summary>
		public void EnableHiveChatApi(AReplCommandProvider.ExecutionContext context)
		{
			if (SingleComponent<HiveDataComponent>.Instance == null)
			{
				context.Print("聊天组件不存在");
				return;
			}
			HA.InitializeChatApis(SingleComponent<HiveDataComponent>.Instance);
			context.Print($"[{App.Name}-{App.DistId}] 开启聊天API成功");
		}

		/// <summary>
		/// Prints each legion cup member with a non-empty MaxMemberWinTimes. The ?. check skips
		/// members where it is null.
		/// </summary>
		public void DebugLegionCup(AReplCommandProvider.ExecutionContext context)
        {
			if (SingleComponent<ZoneLegionCupComponent>.Instance == null)
			{
				context.Print("军团杯组件不存在");
				return;
			}
			foreach (ZoneLegionCupMember member in SingleComponent<ZoneLegionCupComponent>.Instance.Data.Members.Values)
            {
				if (member.MaxMemberWinTimes?.Count > 0)
                {
					context.Print($"guid:{member.Guid}   killData:{member.MaxMemberWinTimes}   成员列表：{string.Join(",", member.TeamList)}");
				}
            }
        }
	}
}
