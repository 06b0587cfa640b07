/*
 * Runs offline simulations of recruitment, spirit-box, wheel, wish, box and camp lotteries many
 * times and logs hit counts and rates, so configured weights and pity rules can be checked against
 * observed frequencies. Most public Debug_ entry points keep pity counters in locals or a
 * DrawParam, call a per-batch helper such as TryDebugDraw, TryDebugThemeWish or TryDrawDebugRace
 * in a loop, carry the updated counters into the next batch, and tally outcomes in dictionaries
 * keyed by quality, card id, config id or outcome code. TryDebugDraw calls PreDraw first, which
 * fixes every slot's quality and extended type from the guards and RandomDrawQuality, and only
 * then asks Select for concrete cards. Select lowers the weight of cards already drawn in the same
 * batch. DrawThemeWheel, DrawThemeShape, GetDynamicProp and GetDynamicCastleTrainCampDrawIndex are
 * static single-draw routines whose running state lives in ref parameters and caller-owned
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
	[HideInHierarchy]
	public partial class DrawHelper: SingleComponent<DrawHelper>
	{
		#region 英魂宝盒(Hero Spirit Box)
		/// <summary>
		/// 仅调试测试用，模拟打开N次英魂宝盒并统计结果
		/// </summary>
		/// <param name="key"> 老版宝盒key id 配置表里key的值 </param>
		/// <param name="times"> 开宝次数 </param>
		public void Debug_DrawHeroSpirit(int key, int times)
		{
			// Keys from 1320 upward give box numbers counting from 1, so key 1321 gives box 2. A
			// key below 1320 is read as the box number itself and shifted up by 1319, so key 2
			// becomes key 1321 with box 2, and both forms reach the same weight row and item
			// lists.
			int box = key - 1320 + 1;
			if (key < 1320)
			{
				box = key;
				key += 1319;
			}

			// The weight row is indexed by quality minus one: Select returns an index into it, and
			// adding one turns that index into the quality that GetItemList expects.
			var weights = HeroSpiritDrawConfigCategory.Instance.GetBoxProp(key);

			// result counts hits per item id and resultQuality counts hits per rolled quality. The
			// rates printed later divide both by times.
			Dictionary<int, int> result = new Dictionary<int, int>();
			Dictionary<int, int> resultQuality = new Dictionary<int, int>();    // 英魂 品质 x 个数

			// Each iteration rolls a quality first and then picks one item from that quality's
			// list with equal chance, so an item's overall rate is its quality's weight share
			// divided by the size of its list.
			for (int i = 0; i < times; i++)
			{
				// 计算当前开出的物品品质
				int quality = RandomX.I.Select(weights, -1) + 1;
				// 根据物品所在宝盒及品质计算掉落物品id
				var arr = HeroSpiritDrawConfigCategory.Instance.GetItemList(box, quality);
				// 随机得到其中一个物品
				int index = RandomX.I.Next(arr.Count);
				int id = arr[index];
				
				// A missing key is seeded with 0 before the increment, because the indexer read
				// inside ++ throws on a key that isn't there.
				if (!result.ContainsKey(id))
				{
					result[id] = 0;
				}
				result[id]++;

				if (!resultQuality.ContainsKey(quality))
					resultQuality[quality] = 0;

				resultQuality[quality]++;
			}

			// Items are listed in the dictionary's order, not sorted; each percentage is hits *
			// 100 / times as a float.
			string tip = $"招募[{box}]共{times}次结果:\n";

			// 检测英魂出率
			foreach (var kv in result)
			{
				tip += $"物品[{kv.Key}]共{kv.Value}次，几率为：{100f * kv.Value / times}%\n";
			}

			tip += "---------------------------------------------\n";

			// 检测品质出率	
			for (int i = 1; i <= 4; i++)
			{
				// Qualities 1 to 4 are printed even when none came up, by seeding a zero first.
				// Each is shown as the Quality value i - 1, matching the shift by one made when
				// rolling.
				if (!resultQuality.ContainsKey(i))
					resultQuality[i] = 0;

				tip += $"品质[{(Quality) (i - 1)}]共{resultQuality[i]}次，几率为：{100f * resultQuality[i] / times}%\n";
			}
			
			// The whole report goes out as one warning so its lines stay together in the log.
			Log.Warning(tip);
		}
		
		/// <summary>
		/// 新宝箱测试，模拟多名玩家开箱并统计红色英魂产出
		/// </summary>
		/// <param name="seed">随机种子，0时不使用种子，每次随机不一样</param>
		public void Debug_HeroSpiritBoxGuard(int box, int players, int times, long seed = 0)
		{
			// Only boxes that HeroSpiritBoxGuard reports as dynamic are simulated; any other box
			// is refused before any state is built.
			if (!HeroSpiritBoxGuard.IsDynamicBox(box))
			{
				Log.Error($"宝盒[{box}]没有配置动态概率，只支持黄金(3)和钻石(4)");
				return;
			}

			// Zero or negative counts are rejected. They would leave the min/max and per-player
			// averages meaningless, and a zero player count would divide by zero.
			if (players <= 0 || times <= 0)
			{
				Log.Error($"模拟参数非法：players={players} times={times}");
				return;
			}

			// weights holds one entry per non-red quality; ResolveQuality reports red as any
			// quality at or past weights.Length.
			var weights = HeroSpiritDrawConfigCategory.Instance.GetBoxPropByBox(box);
			if (weights == null || weights.Length == 0)
			{
				Log.Error($"宝盒[{box}]没有配置概率");
				return;
			}

			// A seed of 0 uses the shared RandomX.I; any other seed builds a dedicated generator
			// from that seed, and it drives every roll in this method, including the per-player
			// countdowns.
			RandomX rng = seed == 0 ? RandomX.I : new RandomX(seed);
			// guardWeights is allocated once and handed to every ResolveQuality call as a scratch
			// array of the same length as weights, so no array is created per draw.
			int[] guardWeights = new int[weights.Length];
			// Only box 4 gets the forced ten-draw guard; for other boxes the countdown starts at
			// -1 and never fires.
			bool enableMythicTenGuard = box == 4;
			// 红色产出分布，key=该玩家开到的红英魂个数
			Dictionary<int, int> playersByRedCount = new Dictionary<int, int>();

			// The totals below are summed over all players; min starts at int.MaxValue so the
			// first player's count always replaces it.
			int totalRedUnits = 0;
			int maxTimesPerPlayer = 0;
			int minRedUnitsPerPlayer = int.MaxValue;
			int maxRedUnitsPerPlayer = 0;
			int forcedMythicGuardCount = 0;
			for (int player = 0; player < players; player++)
			{
				// Each simulated player starts from a default HeroSpiritBoxState, so no pity
				// progress leaks from one player to the next; ResolveQuality advances it by ref.
				HeroSpiritBoxState playerState = default;
				// With the guard on, each player gets a countdown of rng.Next(5) + 1 draws; -1
				// means off.
				int mythicTenGuardRemaining = enableMythicTenGuard ? rng.Next(5) + 1 : -1;
				int redUnitsThisPlayer = 0;

				for (int time = 0; time < times; time++)
				{
					bool mythicTenGuard = false;
					// The countdown drops by one before the check, so a countdown of 3 fires on
					// the third draw (time 2). Setting it to -1 after firing makes the forced
					// guard happen once per player.
					if (mythicTenGuardRemaining > 0)
					{
						mythicTenGuardRemaining--;
					}
					if (enableMythicTenGuard && mythicTenGuardRemaining == 0)
					{
						mythicTenGuard = true;
						mythicTenGuardRemaining = -1;
					}

					// ResolveQuality receives the forced flag and reports through log.Source
					// whether a red result came from the guard, which feeds
					// forcedMythicGuardCount.
					int quality = HeroSpiritBoxGuard.ResolveQuality(box, weights, guardWeights, rng, ref playerState, mythicTenGuard, out HeroSpiritBoxDrawLog log);
					// A quality index equal to or beyond weights.Length counts as a red hero for
					// this player.
					if (quality >= weights.Length)
					{
						redUnitsThisPlayer++;
						if (log.Source == HeroSpiritBoxRedSource.Guard)
						{
							forcedMythicGuardCount++;
						}
					}
				}

				// playersByRedCount is a histogram: key is how many reds one player got, value is
				// how many players got exactly that many.
				playersByRedCount.AddValue(redUnitsThisPlayer, 1);
				totalRedUnits += redUnitsThisPlayer;
				// The per-player extremes are updated after each player's draws finish, so they
				// compare whole-player totals.
				if (redUnitsThisPlayer < minRedUnitsPerPlayer) minRedUnitsPerPlayer = redUnitsThisPlayer;
				if (redUnitsThisPlayer > maxRedUnitsPerPlayer) maxRedUnitsPerPlayer = redUnitsThisPlayer;
			}

			int totalTimes = players * times;

			string str = $"英魂宝盒模拟：宝箱={HeroSpiritBoxGuard.GetBoxName(box)} {players}名玩家 x {times}抽  种子:{seed}\n";

			// The histogram is printed only for more than one player; with a single player it
			// would be one row at 100%.
			if (players > 1)
			{
				str += "红色英魂个数\t玩家数\t占比\n";
				// Keys are copied and sorted ascending so the table runs from fewest to most reds,
				// whatever order the dictionary holds them in.
				List<int> keys = new List<int>(playersByRedCount.Keys);
				keys.Sort();
				for (int i = 0; i < keys.Count; i++)
				{
					int k = keys[i];
					int playerCount = playersByRedCount[k];
					str += $"{k}\t{playerCount}\t{100f * playerCount / players:F2}%\n";
				}
			}

			str += "---------------------------------------------\n";
			str += $"红色英魂总产出：{totalRedUnits}\n";
			str += $"人均红色英魂：{1f * totalRedUnits / players:F3}\n";
			str += $"模拟单抽红色率：{100f * totalRedUnits / totalTimes:F2}%\n";
			str += $"最低/最高红色英魂：{minRedUnitsPerPlayer} / {maxRedUnitsPerPlayer}\n";
			// The guard share is measured against red output, not draws; with no reds the
			// expression yields 0 rather than dividing by zero.
			str += $"强制保底触发：{forcedMythicGuardCount}次，占红色产出 {(totalRedUnits > 0 ? 100f * forcedMythicGuardCount / totalRedUnits : 0f):F2}%\n";
			Log.Warning(str);
		}
		#endregion
		
		#region 普通招募(Normal Draw)
		/// <summary>
		/// 主题招募
		/// </summary>
		/// <param name="times"></param>
		public void Debug_DrawTheme(int times)
		{
			// One DrawParam is reused for every batch, so the counters PreDraw advances carry from
			// one ten-draw into the next.
			var param = new DrawParam(0, 20, 0, 120, 66);
			var nums = new int[10];
			var exDrawTypes = new ExDrawType[10];
			var log = string.Empty;

			// Keys 0 to 3 are pre-seeded so those rows print even with no hits; any other quality
			// or card id appears only once it occurs.
			Dictionary<int, int> dict = new Dictionary<int, int>() { { 0, 0 }, { 1, 0 }, { 2, 0 }, { 3, 0 } };
			Dictionary<ExDrawType, int> dictEx = new Dictionary<ExDrawType, int>();

			for (int i = 0; i < times; i++)
			{
				// MaxQuality is reset to orange before each batch so every ten-draw can reach
				// orange, whatever the last batch left in param.
				param.MaxQuality = (int)Quality.Orange;
				// i * 10 is the number of draws already made. TryDebugDraw uses it to number log
				// lines and to pick the weight table for that point in the run.
				log += TryDebugDraw(ref param, i * 10, nums, exDrawTypes, DrawType.Theme);

				// count
				for (int j = 0; j < nums.Length; j++)
				{
					dict.AddValue(nums[j], 1);
					// Values below 66 are quality levels and values at or above 66 are card ids
					// placed directly by PreDraw. Only orange-or-better quality slots feed the
					// extended-type breakdown.
					if (nums[j] < 66 && nums[j].IsQualityGreaterOrEqual(Quality.Orange))
					{
						dictEx.AddValue(exDrawTypes[j], 1);
					}
				}
			}

			int total = times * 10;

			Log.Warning(log);
			Log.Warning($"{times * 10}次活动招募结果:");
			foreach (var kv in dict)
			{
				// Keys of 66 or more are card ids and are printed as event heroes; smaller keys
				// are quality levels printed through GetQualityTip.
				if (kv.Key >= 66)
				{
					Log.Warning($"活动英雄[{kv.Key}]共{kv.Value}次，几率为：{100f * kv.Value / total}%");
				}
				else
				{
					var tipLog = $"{GetQualityTip((Quality)kv.Key)}共{kv.Value}次，几率为：{100f * kv.Value / total}%";

					// The breakdown uses the one dictEx for all qualities, so every
					// orange-or-better row shows the same counts, each taken as a percentage of
					// that row's own count.
					if (kv.Key < 66 && kv.Key.IsQualityGreaterOrEqual(Quality.Orange))
					{
						tipLog += "\t";
						foreach (ExDrawType exDrawType in Enum.GetValues(typeof(ExDrawType)))
						{
							if (dictEx.ContainsKey(exDrawType))
							{
								int count = dictEx[exDrawType];
								tipLog += $"{GetExtDrawTypeTip(exDrawType)}:{count}次|{100f * count / kv.Value}%  ";
							}
						}
					}

					Log.Warning(tipLog);
				}
			}
		}

		/// <summary>
		/// 主题活动  许愿抽奖项目调试 
		/// </summary>
		/// <param name="times"></param>
		/// <param name="groupId"></param>
		/// <param name="hero"></param>
		/// <param name="channel">0国服 1韩服 2港服</param>
		/// <param name="isAccu">是否带概率补偿</param>
		public void Debug_DrawThemeWish(int times, int groupId, int hero, int channel, bool isAccu = true)
		{
			// results is keyed by 0 for the hero and by amount * 100000 + item id for anything
			// else, the same key TryDebugThemeWish builds.
			Dictionary<int, int> results = new Dictionary<int, int>();
			int totalDraws = 0;       // 每次抽奖英雄间隔数
			// heroAccu persists across batches. Key 0 is the hero pity counter, and a value of -1
			// switches hero pity off. The other keys, added by TryDebugThemeWish, hold per-row
			// counters for threshold items.
			Dictionary<int, int> heroAccuGroup = new Dictionary<int, int>(); // 记录各个组别的独立保底次数 key为0 value为计数 若为-1则关闭当前卡池保底（1抽用）
			heroAccuGroup.Add(0, isAccu ? 0 : -1);
			string logMsg = string.Empty;

			// lastDrawTimes is the draw gap of the last hero and nextGuardTimes the shortened pity
			// for the next cycle. Both pass by ref so each ten-draw sees the last one's result.
			int lastDrawTimes = 0;
			int nextGuardTimes = 0;

			for (int i = 0; i < times; i++)
			{
				// Each call simulates one ten-draw and adds its outcomes to results.
				TryDebugThemeWish(results, groupId, hero, channel, ref totalDraws, ref heroAccuGroup, ref lastDrawTimes, ref nextGuardTimes);
			}

			// Rates are taken over times * 10 single draws, since every call draws ten.
			int total = times * 10;
			
			// 确定渠道 展示
			string channelName=string.Empty;
			// Only channels 0, 1 and 2 have a display name; any other channel prints an empty name
			// but is still simulated with the non-1, non-2 weight rules.
			switch (channel)
			{
				case 0:
					channelName="国服";
					break;
				case 1:
					channelName="韩服";
					break;
				case 2:
					channelName="港服";
					break;
			}
			Log.Warning($"{times * 10}次主题招募[{groupId}-{hero}]结果:     渠道:{channelName}");
			
			List<int> keyList = new List<int>(results.Keys);
			
			// 获取物品配置 表现-权重  用于比对几率关系
			List<WishDrawPropConfig> drawProps = WishDrawPropConfigCategory.Instance.GetPool(groupId, hero, 0);
			Dictionary<int, WishDrawPropConfig> poolDict = new Dictionary<int, WishDrawPropConfig>();
			for (int i = 0; i < drawProps.Count; i++)
			{
				// 用id和数量组合作为keyvalue 用于匹配之前统计抽奖记录的字典
				int poolKey = drawProps[i].Index == 0 ? 0 : Math.Max(drawProps[i].Num, 1) * 100000 + drawProps[i].ItemId;
				poolDict[poolKey] = drawProps[i];
			}
			
			// Each key is packed into one ulong for sorting: the config weight sits in the low 40
			// bits and the hero flag in bit 50, so the hero key ranks above every item. Keys with
			// no config row get no weight bits and rank among the lowest.
			SortHelper.SortQ(keyList, a => {
				ulong value = 0UL;
				// 1) 主键权重（越大越靠前）
				if (poolDict.TryGetValue(a, out var w))
					SortHelper.SetSortValueBits(ref value, 0, 40, w.Weight, false); // 40bit 权重

				// 2) 次级布尔：主角优先
				SortHelper.SetSortValueBits(ref value, 50, a == 0); // 主角放第50bit

				// 返回一个 ulong，主角位在高位，权重在低位
				return value;
			}, false);
			
			
			for (int i = 0; i < keyList.Count; i++)
			{
				var itemKey = keyList[i]; 
				// A key splits back by the 100000 base: 301234 gives item 1234 with amount 3, and
				// the hero key 0 gives item 0, which selects the hero line below.
				var itemId = keyList[i] % 100000;
				var itemNum = keyList[i] / 100000;
				var count = results[itemKey];
				WishDrawPropConfig cfg = poolDict.ContainsKey(itemKey) ? poolDict[itemKey] : null;
				int weight = cfg?.Weight ?? 0;
				// The weight is shown as weight / 100 percent, and only rows flagged IsBroadcast
				// get the broadcast tag; keys without a config row show weight 0.
				string broadMsg = cfg != null ? cfg.IsBroadcast ? "广播" : "": "" ;
				if (itemId==0)
				{
					Log.Warning($"指定英雄[{hero}]共{count}次，几率为：{100f * count / total}%, 权重：{weight / 100f}%  {broadMsg}");
				}
				else
				{
					Log.Warning($"物品[{itemId}]x{itemNum}共{count}次，几率为：{100f * count / total}%, 权重：{weight / 100f}%  {broadMsg}");
				}
			}
		}


		/// <summary>
		/// Parameters: total is the running draw count, heroAccu holds the pity counters,
		/// lastDrawTimes is the draw gap of the previous hero, and nextGuardTimes is the shortened
		/// pity for the next cycle.
		/// </summary>
		private void TryDebugThemeWish(Dictionary<int, int> dict, int groupId, int hero, int channel, ref int total, ref Dictionary<int, int> heroAccu, ref int lastDrawTimes, ref int nextGuardTimes)
		{
			// The pool list is read once per ten-draw; its list position j is the index used by
			// drawTimes and by the weight callback below.
			var config = WishDrawPropConfigCategory.Instance.GetPool(groupId, hero, 0);
			int drawCount = 10;
			var drawTimes = new Dictionary<int, int>();
			// drawTimes tracks only hero rows and threshold rows, keyed by list position and
			// seeded from heroAccu. The reset after each draw looks rows up by prop.Index, so a
			// counter resets on a hit only where a row's Index equals its position.
			for (int j = 0, count = config.Count; j < count; j++)
			{
				var c = config[j];
				if (c.Threshold > 0 || c.Index == 0)
				{
					if (heroAccu.TryGetValue(j, out int value))
					{
						drawTimes.Add(j, value);
					}
					else
					{
						drawTimes.Add(j, 0);
					}
				}
			}

			// GuradTimes from this hero config is the full pity length used for the forced hero
			// and for the weight bands.
			var wishDrawHeroConfig = WishDrawHeroConfigCategory.Instance.GetConfig(groupId, hero);
			int[] cardIndex = new int[drawCount];

			// times starts from the saved hero counter; it stays unchanged while heroAccu[0] is
			// -1, because the increment below runs only when pity is on.
			int times = heroAccu[0];
			int guardTimes = wishDrawHeroConfig.GuradTimes;

			string log =$"保底{guardTimes}";

		
			for (int t = 0; t < drawCount; t++)
			{
				bool isGuarantee = false;
				WishDrawPropConfig prop = null;
				// 英雄保底 检测抽UP英雄间隔并调整权重
				if (heroAccu[0] >= 0)// -1 为当前周期关闭英雄保底
				{
					times = times + 1;
					// A shortened pity from the last guaranteed hero applies when set, capped at
					// the full pity. With guard 120 and nextGuardTimes 100, the hero is forced on
					// the 100th draw since the last one.
					var needHero = nextGuardTimes > 0 ? Math.Min(nextGuardTimes, guardTimes):guardTimes;
					if (times >=  needHero ) // 保底抽到
					{
						// The first pool row is taken as the hero row whenever pity fires,
						// skipping the weighted roll completely.
						prop = config[0];
						isGuarantee = true;
					}
				}

				if (!isGuarantee) //英雄没触发保底
				{
					// lucky is 1 when the previous hero came early and 0 otherwise. A value of 1
					// turns on the early-draw weight cuts below; a value of 0 leaves those bands
					// at their listed weights.
					int lucky;
					// 根据不同的抽卡渠道 区分展示
					if (channel == 2)
					{
						// For channel 2 a previous gap of 1 to 49 draws sets lucky; a gap of 0,
						// meaning no hero yet, or of 50 or more leaves it 0.
						lucky = (lastDrawTimes == 0 || lastDrawTimes >= 50) ? 0 : 1; // 非保底但99 50抽到概率降低首抽 75% 50%
					}
					else
					{
						// For other channels the cutoff scales with pity: guard 120 gives 120 / 2
						// - 15 = 45, so a previous gap of 1 to 44 sets lucky.
						lucky = (lastDrawTimes == 0 || lastDrawTimes >= guardTimes/2-15) ? 0 : 1; // 80抽里面英雄数量其实已经确定了5个 时间均匀一下开  45抽到概率降低首抽 75%和50%
					}

					// The callback returns each row's weight for this draw; i is the row's list
					// position. drawTimes[i] is read only for hero rows and threshold rows, which
					// are exactly the rows seeded into drawTimes.
					prop = RandomX.I.Select(config, (p, i) =>
					{
						if (channel == 1) // 如果是韩服直接返回权重
						{
							return p.Weight;
						}
						else if (channel == 2) // 如果是港服
						{
							if (p.Index == 0) // 是英雄道具
							{
								if (drawTimes[i] < 30) //0-30 概率降低75%
								{
									// With weight 1000, a gap under 30 gives 1000 - 750 = 250 when
									// lucky and 1000 otherwise; 30 to 79 gives 500 or 1000.
									var val = p.Weight - (int)(p.Weight * 0.75f) * lucky;
									return val;
								}
								else if (drawTimes[i] < 80) //30-80 降低50%
								{
									var val = p.Weight - (int)(p.Weight * 0.50f) * lucky;
									return val;
								}
								else if (drawTimes[i] >= guardTimes - 20) // 100-120 概率3倍
								{
									// This band is tested only after the under-80 bands, so with
									// guard 120 it covers 100 and up; a pity of 100 or less makes
									// it start right at 80.
									var val = p.Weight * 3;
									return val;
								}
								else // 80-100 100%
								{
									return p.Weight;
								}
							}
							else // 自选
							{
								// Threshold rows ramp up linearly until their threshold: threshold
								// 10 and weight 500 give 4 * 500 / 10 = 200 four draws after the
								// last hit, and 0 on the draw right after a hit. Integer division
								// rounds down.
								if (p.Threshold > 0 && drawTimes[i] < p.Threshold)
								{
									return (drawTimes[i] * p.Weight / p.Threshold);
								}
								return p.Weight;
							}
						}
						else
						{
							if (p.Index == 0)
							{
								// reducedBandEnd is the upper end of the 25% band, picked for known guard
								// counts; any other guard gives guard/4+10, so a guard of 100
								// gives 35.
								int reducedBandEnd = 45;
								if (guardTimes == 80)
								{
									reducedBandEnd = 30;
								}
								else if (guardTimes == 120)
								{
									reducedBandEnd = 40;
								}
								else if (guardTimes == 140)
								{
									reducedBandEnd = 45;
								}
								else
								{
									reducedBandEnd = guardTimes / 4 + 10;
								}


								// Below 20 draws the hero weight is a quarter whatever lucky is:
								// weight 1000 gives 250.
								if (drawTimes[i] < 20) //0-20 概率降低75%
								{
									var val = (int)(p.Weight * 0.25f);
									return val;
								}
								else if (drawTimes[i] < reducedBandEnd) //20-45 降低25%
								{
									// In the second band weight 1000 gives 750 - 250 = 500 when
									// lucky and 750 otherwise; with guard 120 this band runs from
									// 20 to 39.
									var val = (int)(p.Weight * 0.75f) - (int)(p.Weight * 0.25f) * lucky;
									return val;
								}
								else if(drawTimes[i] < reducedBandEnd + 20) //45-65 降低50%
								{
									// The next 20 draws give 1000 - 500 = 500 when lucky and the
									// full 1000 otherwise; with guard 120 that is draws 40 to 59.
									var val = p.Weight - (int)(p.Weight * 0.50f) * lucky;
									return val;
								}
								else if (drawTimes[i] >= guardTimes - 20) // 100-120 概率3倍
								{
									// From guardTimes - 20 the hero weight triples: guard 120
									// gives 3000 from draw 100. The gap between this and the band
									// above gets the plain weight.
									var val = p.Weight * 3;
									return val;
								}
								else // 65-80 100%
								{
									return p.Weight;
								}
							}
							else
							{
								if (p.Threshold > 0 && drawTimes[i] < p.Threshold)
								{
									return (drawTimes[i] * p.Weight / p.Threshold);
								}
								return p.Weight;
							}
						}
						
					});
				}

				// Every tracked counter goes up by one after each draw, and the drawn row's
				// counter is then zeroed, so each counter means draws since that row last came up.
				foreach (var k in drawTimes.Keys.ToArray())
				{
					drawTimes[k] = drawTimes[k] + 1;
				}

				if (drawTimes.ContainsKey(prop.Index))
				{
					drawTimes[prop.Index] = 0;
				}

				if (prop.Index == 0)
				{
					// 更新数据比如幸运和情缘buff值
					lastDrawTimes = times;
					// A hero clears any shortened pity; only a guaranteed hero on a channel other
					// than 1 sets a new one below.
					nextGuardTimes = 0;
					// 外部需要计算英雄重复出现的情况
					times = 0;
					if (channel!=1)
					{
						if (isGuarantee)
						{
							// The two candidate pity lengths are the full pity minus each
							// ThemeDrawNextGuard entry: with guard 120 and entries of 10 and 20
							// they would be 110 and 100.
							var guardConfig = wishDrawHeroConfig.GuradTimes-CommonConfig.ThemeDrawNextGuard[0];
							var guardConfig2 = wishDrawHeroConfig.GuradTimes-CommonConfig.ThemeDrawNextGuard[1];
							nextGuardTimes = RandomX.I.Select(guardConfig, guardConfig2);
						}
					}
				}
				
				cardIndex[t] = prop.Index;
				var itemId = prop.Index == 0 ? wishDrawHeroConfig.Hero : prop.ItemId;
				// A non-positive Num counts as 1, keeping the result key consistent with the
				// config key the report builds.
				var count = prop.Num>0 ? prop.Num : 1; //奖励物品数量修正   999/20000：英雄碎片碎片 每种英雄 应该是唯一的ID  并且显示的数量属于数量修正
				// Multiplying the amount by 100000 keeps the same item in different amounts apart;
				// this only holds while item ids stay below 100000.
				var key = prop.Index == 0 ? 0 : count * 100000 + itemId; // 用ID和数量组成key
				dict.AddValue(key, 1);
				// total counts every single draw made across batches, whatever was drawn.
				total = total + 1;
				
				if (prop.IsBroadcast)
				{
					var tip  = itemId==wishDrawHeroConfig.Hero? UnitHelper.Instance.GetUnitTopName(itemId) :itemId +"";
				}
				
			}

			// Counters are written back so the next ten-draw resumes them; heroAccu[0] takes the
			// local times rather than kv.Value, and is left at -1 when pity is off.
			foreach (var kv in drawTimes)
			{
				// 更新记录
				// 0为英雄保底的计时器 所以独立计算
				if (kv.Key == 0 && heroAccu[0] >= 0)
				{
					heroAccu[0] = times;
				}
				else if (kv.Key != 0)
				{
					// 更新独立组别保底的计时器
					heroAccu[kv.Key] = kv.Value;
				}
			}
		}
		#endregion

		#region 普通招募 (Normal Draw)
		/// <summary>
		/// Same as the time draw with every pity setting skipped, so only the configured quality
		/// weights and the last-slot purple rule apply.
		/// </summary>
		public void Debug_DrawNoAccu(int times) => Debug_Draw(times, DrawType.None, UnitRace.None, isAccu: false);

		public void Debug_Draw(int times, DrawType drawType = DrawType.None, UnitRace race = UnitRace.None, bool isAccu = true)
		{
			var normalGuard = 0;
			// The normal guard differs by type: None uses 20, Race 30, Friend 0, and any type
			// without a case keeps 0, which turns the guard off in PreDraw.
			switch (drawType)
			{
				case DrawType.None:
					normalGuard = 20;
					break;
				case DrawType.Race:
					normalGuard = 30;
					break;
				case DrawType.Friend:
					normalGuard = 0;
					break;
			}

			// The first constructor argument starts the normal counter at 0; the rest of param's
			// counters are filled per batch below.
			var param = new DrawParam(0, normalGuard);
			var nums = new int[10];
			var exDrawTypes = new ExDrawType[10];
			// Only the plain time draw turns on AccuPurple, which turns the last slot purple when
			// a ten-draw would otherwise end with no purple or orange.
			param.AccuPurple = drawType == DrawType.None;

			var log = string.Empty;

			Dictionary<int, int> dict = new Dictionary<int, int>() { { 0, 0 }, { 1, 0 }, { 2, 0 }, { 3, 0 } };
			Dictionary<ExDrawType, int> dictEx = new Dictionary<ExDrawType, int>();
			// These two locals carry the dimming and mythic counters between batches, because the
			// pity block writes them into param before every batch.
			int dimmingTimes = 0;
			int orangeSSSTimes = 0;
			for (int i = 0; i < times; i++)
			{
				// totalTimes is the number of draws made before this batch: 0, 10, 20 and so on.
				int totalTimes = i * 10;

				// 带保底时设置各类保底参数
				if (isAccu && drawType == DrawType.None)
				{
					// The dimming guard stays at 400 draws; the mythic guard is 130 through draw
					// 500 and 150 after that.
					param.DimmingTimes = dimmingTimes;
					param.DimmingGuard = 400;
					if (totalTimes <= 500)
					{
						param.OrangeSSSTimes = orangeSSSTimes;
						param.OrangeSSSGuard = 130;
					}
					else
					{
						param.OrangeSSSTimes = orangeSSSTimes;
						param.OrangeSSSGuard = 150;
					}

					// 最新的概率补偿增加神话首抽概率
					if (orangeSSSTimes == totalTimes && totalTimes >= 100)
					{
						// The boost runs only while OrangeSSSTimes still equals the total drawn,
						// meaning no mythic or dimming reset has happened yet. Draws 100 and 110
						// give a 20% per-slot roll and 120 gives 30%. The set value stays on param
						// until AfterPreDrawType clears it.
						if (totalTimes <= 110)
						{
							param.OrangeSSSProps = 20;
						}
						else if (totalTimes <= 120)
						{
							param.OrangeSSSProps = 30;
						}
						else if(totalTimes < 130)
						{
							param.OrangeSSSProps = 40;
						}
					}

					// At exactly draw 1000 the batch is a task ten-draw: four slot indices picked
					// by SelectItems from 0 to 9 are forced orange by PreDraw.
					if (totalTimes == 1000)
					{
						param.TaskSpecialTenDraw = true;
						param.TaskSpecialIndexArr = (RandomX.I.SelectItems(new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, 4)).ToArray();
					}
					else
					{
						param.TaskSpecialTenDraw = false;
					}
				}

				param.MaxQuality = (int)Quality.Orange;
				log += TryDebugDraw(ref param, totalTimes, nums, exDrawTypes, drawType, race: race);

				// PreDraw has advanced or reset these counters; copying them out lets the next
				// batch restore them after its guard settings are applied.
				dimmingTimes = param.DimmingTimes;
				orangeSSSTimes = param.OrangeSSSTimes;

				// count
				for (int j = 0; j < nums.Length; j++)
				{
					dict.AddValue(nums[j], 1);
					if (nums[j] < 66 && nums[j].IsQualityGreaterOrEqual(Quality.Orange))
					{
						dictEx.AddValue(exDrawTypes[j], 1);
					}
				}
			}

			int total = times * 10;
			Log.Warning(log);
			Log.Warning($"{times * 10}次 {GetDrawTypeTip(drawType)}{(isAccu ? "" : "不带保底")} 结果:");
			foreach (var kv in dict)
			{
				var tipLog = $"{GetQualityTip((Quality)kv.Key)}共{kv.Value}次，几率为：{100f * kv.Value / total}%";

				if (kv.Key < 66 && kv.Key.IsQualityGreaterOrEqual(Quality.Orange))
				{
					tipLog += "\t";
					foreach (ExDrawType exDrawType in Enum.GetValues(typeof(ExDrawType)))
					{
						if (dictEx.ContainsKey(exDrawType))
						{
							int count = dictEx[exDrawType];
							tipLog += $"{GetExtDrawTypeTip(exDrawType)}:{count}次|{100f * count / kv.Value}%  ";
						}
					}
				}

				Log.Warning(tipLog);
			}
		}
		#endregion

		#region 高级招募 (Advanced Draw)
		/// <summary>
		/// This type has no case in Debug_Draw's switch and the pity block needs DrawType.None, so
		/// it runs with no normal, dimming or mythic guard.
		/// </summary>
		public void Debug_DrawNormal(int times) => Debug_Draw(times, DrawType.Normal);
		#endregion

		#region 积分招募 (Score Draw)
		/// <summary>
		/// Like the advanced draw, the score type gets no guard from Debug_Draw. PreDraw also
		/// exempts Score from the three-orange cap.
		/// </summary>
		public void Debug_DrawScore(int times) => Debug_Draw(times, DrawType.Score);
		#endregion

		#region 阵营招募 (Camp Draw)
		/// <summary>
		/// 单抽
		/// </summary>
		/// <param name="times"></param>
		/// <param name="drawCount"></param>
		public void Debug_DrawRace(int times, int drawCount, UnitRace race = UnitRace.Human)
		{
			// normal and special hold the counters for dimming races, and commonNormal holds the
			// counter for other races; drawnTotal is the number of draws made so far.
			int normal = 0, commonNormal = 0;
			int special = 0, drawnTotal = 0;
			var dict = new Dictionary<int, int>();
			// mat is shared by every batch through ref. It records that the last config-2 guard
			// gave a material, so the next guard gives a hero.
			var mat = false;

			for (int j = 0; j < times; j++)
			{
				var normalTimes = 0;
				var normalGuard = 0;
				var specialTimes = 0;
				var specialGuard = 0;
				// Dimming races use config 2's guard plus a special guard of 7 draws; other races
				// use config 1's guard and a special guard of 0, which switches the special guard
				// off.
				if (CollectionUtil.Instance.IsDimmingRace(race))
				{
					normalTimes = normal;
					normalGuard = DrawRacePropConfigCategory.Instance.Get(2).GuardTimes;
					specialTimes = special;
					specialGuard = 7;
				}
				else
				{
					normalTimes = commonNormal;
					normalGuard = DrawRacePropConfigCategory.Instance.Get(1).GuardTimes;
				}

				// A fresh DrawParam is built each batch from the saved counters, so only the
				// fields copied back below survive between batches.
				var param = new DrawParam(normalTimes, normalGuard);
				param.SetExtra((int)race, HornType.DrawPurple);
				param.SpecialTimes = specialTimes;
				param.SpecialGuard = specialGuard;
				// drawnTotal selects which draw-count weight table is used for card weights in
				// this batch.
				TryDrawDebugRace(drawCount, ref param, "势力抽卡", race, drawnTotal, dict, ref mat);

				if (CollectionUtil.Instance.IsDimmingRace(race))
				{
					normal = param.NormalTimes;
					special = param.SpecialTimes;
				}
				else
				{
					commonNormal = param.NormalTimes;
				}

				drawnTotal += drawCount;
			}

			var total = times * drawCount;
			Log.Warning($"debuf阵营招募测试 种族{race} 总抽数{total}");
			var result = "";
			// Outcome codes 0 to 10 are the ones TryDrawDebugRace records; codes that never
			// occurred are left out. Each rate is hits over times * drawCount.
			for (int i = 0; i <= 10; i++)
			{
				if (dict.TryGetValue(i, out var num))
				{
					if (i == 0)
					{
						result += "四族光暗 ";
					}
					else if (i == 1)
					{
						result += "保底英雄 ";
					}
					else if (i == 2)
					{
						result += "保底升星材料 ";
					}
					else if (i == 3)
					{
						result += "神话 ";
					}
					else if (i == 4)
					{
						result += "传说 ";
					}
					else if (i == 5)
					{
						result += "史诗 ";
					}
					else if (i == 6)
					{
						result += "升星材料 ";
					}
					else if (i == 7)
					{
						result += "史诗碎片 ";
					}
					else if (i == 8)
					{
						result += "精英英雄 ";
					}
					else if (i == 9)
					{
						result += "精英碎片 ";
					}
					else if (i == 10)
					{
						result += "保底史诗碎片 ";
					}

					result += $"{num} 次 概率{(num * 1f / total) * 100f}%\n";
				}
			}

			Log.Warning(result);
		}

		/// <summary>
		/// Runs times single race draws against one roll each. Outcome codes go into dict, and the
		/// normal and special counters in param are updated by ref.
		/// </summary>
		private static void TryDrawDebugRace(int times, ref DrawParam param, string logFrom, UnitRace race, int total, Dictionary<int, int> dict, ref bool mat)
		{
			var uid = RadixHelper.UID(IdGenerater.GenerateId());

			DrawType drawType = DrawType.Race;
			ExDrawType exDrawType;
			var random = RandomX.I;
			// The dimming pool is always loaded, because the dimming band draws from it for every
			// race.
			Dictionary<int, List<int>> drawPool = PlayerExtension.GetDimmingDrawPool(true);
			// Card weights come from the table for total, the number of draws made before this
			// batch.
			var weights = DrawUnitPropConfigCategory.Instance.GetDrawWeights(total, (int)Quality.Orange, drawType);
			DrawRacePropConfig config;
			Dictionary<int, List<int>> drawPool2;
			// Demigod and Darkin use config 2 and draw every hero from the dimming pool; any other
			// race uses config 1 and its own race pool.
			if (race == UnitRace.Demigod || race == UnitRace.Darkin)
			{
				config = DrawRacePropConfigCategory.Instance.Get(2); //抽光暗
				drawPool2 = drawPool;
			}
			else
			{
				config = DrawRacePropConfigCategory.Instance.Get(1); //抽非光暗
				drawPool2 = PlayerExtension.GetDrawPool(true,race);
			}

			int dimmingProp = config.DimmingProp;
			Dictionary<int, int> drawnCardCounts = null;
			for (int j = 0; j < times; j++)
			{
				// Both counters go up before the roll, so the first draw after a reset sees 1; the
				// normal guard fires on the draw where NormalTimes reaches NormalGuard.
				param.NormalTimes++;
				param.SpecialTimes++;
				int drawCard = 0;
				int eqCount = 0;
				int eqId = 0;
				int drawQuality = 0;

				exDrawType = ExDrawType.None;
				var orangeProp = config.SSSOrangeHeroProp;
				if (param.NormalTimes < config.DynamicTimes)
				{
					// Before DynamicTimes the mythic rate rises in a straight line; it is multiplied
					// before the division, so a prop of 100 over 30 draws gives 33 at 10 draws.
					// Math.Max keeps a zero from dividing.
					orangeProp = config.SSSOrangeHeroProp * param.NormalTimes / Math.Max(1, config.DynamicTimes);
				}

				var totalProp = config.GetTotalProp();
				var roll = random.Next(totalProp);
				// One roll is matched against cumulative bands. With DimmingProp 100, a mythic
				// prop of 50 and SSOrangeHeroProp 200, rolls 0 to 99 are dimming, 100 to 149
				// mythic and 150 to 349 legend.
				int bandEnd = config.DimmingProp;
				// A dimming hit resets only the normal counter; the special counter keeps running.
				if ((config.DimmingProp != 0 && roll < bandEnd) || exDrawType == ExDrawType.Dimming)
				{
					drawCard = Instance.Debug_Select(drawPool[(int)Quality.Orange], drawnCardCounts, weights, ExDrawType.Dimming, random);
					param.NormalTimes = 0;
					dict.AddValue(0, 1);
				}
				else if (param.NormalGuard > 0 && param.NormalTimes >= param.NormalGuard)
				{
					// The guard is checked before any rolled band past dimming, so on a guard draw
					// the roll matters only for the dimming band.
					if (config.Id == 2)
					{
						param.SpecialTimes = 0;
						// Because of the non-short-circuit |, Select on GuardProp always runs and
						// uses a random number even when mat already forces the hero. A material
						// result sets mat, so the next guard gives a hero.
						if ((random.Select(config.GuardProp, -1) == 0) | mat)
						{
							dict.AddValue(1, 1);
							exDrawType = ExDrawType.Dimming;
							drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, exDrawType, random);
							param.NormalTimes = 0;
							mat = false;
						}
						else
						{
							dict.AddValue(2, 1);
							eqCount = 1;
							eqId = ItemConfigCategory.Instance.GetUnitQualityItemByRaceAndQuality(UnitRace.Dimming, Quality.Orange);
							param.NormalTimes = 0;
							mat = true;
						}
					}
					else
					{
						// Config 1's guard always gives a mythic-typed hero and resets the normal
						// counter.
						dict.AddValue(1, 1);
						exDrawType = ExDrawType.SSS;
						drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, exDrawType, random);
						param.NormalTimes = 0;
					}
				}
				else
				{
					// Each branch adds its prop to bandEnd, so roll falls into cumulative bands in
					// this fixed order; changing the order changes which outcome each roll maps
					// to.
					bandEnd += orangeProp;
					// A mythic hit resets the normal counter; under config 2 it also clears mat
					// and the special counter, so the next guard starts the hero-or-material
					// choice afresh.
					if (orangeProp != 0 && roll < bandEnd)
					{
						dict.AddValue(3, 1);
						exDrawType = config.Id == 2 ? ExDrawType.Dimming : ExDrawType.SSS;
						drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, exDrawType, random);
						param.NormalTimes = 0;
						if (config.Id == 2)
						{
							mat = false;
							param.SpecialTimes = 0;
						}
					}
					else
					{
						bandEnd += config.SSOrangeHeroProp;
						if ((config.SSOrangeHeroProp != 0 && roll < bandEnd))
						{
							dict.AddValue(4, 1);
							// Legend and epic heroes leave the normal counter running, so they do
							// not push back the guard.
							drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, ExDrawType.SS, random);
						}
						else
						{
							bandEnd += config.OrangeHeroProp;
							if (config.OrangeHeroProp != 0 && roll < bandEnd)
							{
								dict.AddValue(5, 1);
								drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, ExDrawType.None, random);
							}
							else
							{
								bandEnd += config.QualityItemProp;
								if (config.QualityItemProp != 0 && roll < bandEnd)
								{
									// The material band resets the special counter only under
									// config 2; config 1 materials use the drawn race instead of
									// the dimming race.
									dict.AddValue(6, 1);
									eqCount = 1;
									if (config.Id == 2)
									{
										eqId = ItemConfigCategory.Instance.GetUnitQualityItemByRaceAndQuality(UnitRace.Dimming, Quality.Orange);
										param.SpecialTimes = 0;
									}
									else
									{
										eqId = ItemConfigCategory.Instance.GetUnitQualityItemByRaceAndQuality(race, Quality.Orange);
									}
								}
								else
								{
									bandEnd += config.OrangeChipProp;
									// The chip branch also runs when the special guard is due,
									// even if the roll fell past this band. Code 7 marks a rolled
									// chip and 10 a forced one.
									if ((config.OrangeChipProp != 0 && roll < bandEnd) ||
										(param.SpecialGuard != 0 && param.SpecialTimes >= param.SpecialGuard))
									{
										if (config.OrangeChipProp != 0 && roll < bandEnd)
										{
											dict.AddValue(7, 1);
										}
										else
										{
											dict.AddValue(10, 1);
										}

										eqCount = config.OrangeChipCount;
										if (config.Id == 2)
										{
											eqId = ItemConfigCategory.Instance.GetRandomDimmingSoulStone(random);
											param.SpecialTimes = 0;
										}
										else
										{
											eqId = ItemConfigCategory.Instance.GetRaceSoulStone(race, Quality.Orange);
										}
									}
									else
									{
										bandEnd += config.PurpleHeroProp;
										if (config.PurpleHeroProp != 0 && roll < bandEnd)
										{
											// Purple heroes pass null weights, so Select gives
											// every allowed purple card the default weight of
											// 1000, lowered for repeats.
											dict.AddValue(8, 1);
											drawQuality = (int)Quality.Purple;
											drawCard = Instance.Debug_Select(drawPool2[drawQuality], drawnCardCounts, null, ExDrawType.None, random);
										}
										else
										{
											bandEnd += config.PurpleChipProp;
											// The last band tests roll against totalProp, which
											// always holds, so any roll left over becomes a purple
											// chip when PurpleChipProp is nonzero.
											if (config.PurpleChipProp != 0 && roll <= totalProp)
											{
												dict.AddValue(9, 1);
												eqCount = config.PurpleChipCount;
												eqId = ItemConfigCategory.Instance.GetRaceSoulStone(race, Quality.Purple);
											}
										}
									}
								}
							}
						}
					}
				}

				// Each result, including 0 for item outcomes, is recorded for multi-draw batches,
				// so Select lowers the weight of cards already drawn in this batch.
				if (times > 1)
				{
					if (drawnCardCounts == null)
					{
						drawnCardCounts = Pools.GetDict<int, int>();
					}

					drawnCardCounts.AddValue(drawCard, 1);
				}
			}

			// drawnCardCounts stays null for single draws, so Release receives null then.
			Pools.Release(drawnCardCounts);
		}

		/// <summary>
		/// 单抽
		/// </summary>
		/// <param name="times"></param>
		/// <param name="drawCount"></param>
		public void Debug_DrawRaceKR(int times, int drawCount, UnitRace race = UnitRace.Human)
		{
			// Runs the same batches as Debug_DrawRace but through TryDrawDebugRaceKR, which has no
			// material-to-hero carry flag.
			int normal = 0, commonNormal = 0;
			int special = 0, drawnTotal = 0;
			var dict = new Dictionary<int, int>();

			for (int j = 0; j < times; j++)
			{
				var normalTimes = 0;
				var normalGuard = 0;
				var specialTimes = 0;
				var specialGuard = 0;
				if (CollectionUtil.Instance.IsDimmingRace(race))
				{
					normalTimes = normal;
					normalGuard = DrawRacePropConfigCategory.Instance.Get(2).GuardTimes;
					specialTimes = special;
					specialGuard = 7;
				}
				else
				{
					normalTimes = commonNormal;
					normalGuard = DrawRacePropConfigCategory.Instance.Get(1).GuardTimes;
				}

				var param = new DrawParam(normalTimes, normalGuard);
				param.SetExtra((int)race, HornType.DrawPurple);
				param.SpecialTimes = specialTimes;
				param.SpecialGuard = specialGuard;
				TryDrawDebugRaceKR(drawCount, ref param, "势力抽卡", race, drawnTotal, dict);

				if (CollectionUtil.Instance.IsDimmingRace(race))
				{
					normal = param.NormalTimes;
					special = param.SpecialTimes;
				}
				else
				{
					commonNormal = param.NormalTimes;
				}

				drawnTotal += drawCount;
			}

			var total = times * drawCount;
			Log.Warning($"debuf阵营招募测试 种族{race} 总抽数{total}");
			var result = "";
			for (int i = 0; i <= 10; i++)
			{
				if (dict.TryGetValue(i, out var num))
				{
					if (i == 0)
					{
						result += "四族光暗 ";
					}
					else if (i == 1)
					{
						result += "保底英雄 ";
					}
					else if (i == 2)
					{
						result += "保底升星材料 ";
					}
					else if (i == 3)
					{
						result += "神话 ";
					}
					else if (i == 4)
					{
						result += "传说 ";
					}
					else if (i == 5)
					{
						result += "史诗 ";
					}
					else if (i == 6)
					{
						result += "升星材料 ";
					}
					else if (i == 7)
					{
						result += "史诗碎片 ";
					}
					else if (i == 8)
					{
						result += "精英英雄 ";
					}
					else if (i == 9)
					{
						result += "精英碎片 ";
					}
					else if (i == 10)
					{
						result += "保底史诗碎片 ";
					}

					result += $"{num} 次 概率{(num * 1f / total) * 100f}%\n";
				}
			}

			Log.Warning(result);
		}

		/// <summary>
		/// Uses the same band cascade as TryDrawDebugRace with two differences: the mythic prop is
		/// not ramped by NormalTimes, and the config-2 guard outcome comes from GuardProp alone.
		/// </summary>
		private static void TryDrawDebugRaceKR(int times, ref DrawParam param, string logFrom, UnitRace race, int total, Dictionary<int, int> dict)
		{
			var uid = RadixHelper.UID(IdGenerater.GenerateId());

			DrawType drawType = DrawType.Race;
			ExDrawType exDrawType;
			var random = RandomX.I;

			Dictionary<int, List<int>> drawPool = PlayerExtension.GetDimmingDrawPool(true);
			var weights = DrawUnitPropConfigCategory.Instance.GetDrawWeights(total, (int)Quality.Orange, drawType);
			DrawRacePropConfig config;
			Dictionary<int, List<int>> drawPool2;
			if (race == UnitRace.Demigod || race == UnitRace.Darkin)
			{
				config = DrawRacePropConfigCategory.Instance.Get(2); //抽光暗
				drawPool2 = drawPool;
			}
			else
			{
				config = DrawRacePropConfigCategory.Instance.Get(1); //抽非光暗
				drawPool2 = PlayerExtension.GetDrawPool(true,race);
			}

			int dimmingProp = config.DimmingProp;
			Dictionary<int, int> drawnCardCounts = null;
			for (int j = 0; j < times; j++)
			{
				param.NormalTimes++;
				param.SpecialTimes++;
				int drawCard = 0;
				int eqCount = 0;
				int eqId = 0;
				int drawQuality = 0;

				exDrawType = ExDrawType.None;
				// The mythic prop stays at its configured value from the first draw, so early
				// draws have the same mythic band as late ones.
				var orangeProp = config.SSSOrangeHeroProp;

				var totalProp = config.GetTotalProp();
				var roll = random.Next(totalProp);
				int bandEnd = config.DimmingProp;
				if ((config.DimmingProp != 0 && roll < bandEnd) || exDrawType == ExDrawType.Dimming)
				{
					drawCard = Instance.Debug_Select(drawPool[(int)Quality.Orange], drawnCardCounts, weights, ExDrawType.Dimming, random);
					param.NormalTimes = 0;
					dict.AddValue(0, 1);
				}
				else if (param.NormalGuard > 0 && param.NormalTimes >= param.NormalGuard)
				{
					if (config.Id == 2)
					{
						param.SpecialTimes = 0;
						// Here each config-2 guard chooses independently between hero and
						// material; two material results in a row are possible.
						if ((random.Select(config.GuardProp, -1) == 0))
						{
							dict.AddValue(1, 1);
							exDrawType = ExDrawType.Dimming;
							drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, exDrawType, random);
							param.NormalTimes = 0;
						}
						else
						{
							dict.AddValue(2, 1);
							eqCount = 1;
							eqId = ItemConfigCategory.Instance.GetUnitQualityItemByRaceAndQuality(UnitRace.Dimming, Quality.Orange);
							param.NormalTimes = 0;
						}
					}
					else
					{
						dict.AddValue(1, 1);
						exDrawType = ExDrawType.SSS;
						drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, exDrawType, random);
						param.NormalTimes = 0;
					}
				}
				else
				{
					bandEnd += orangeProp;
					if (orangeProp != 0 && roll < bandEnd)
					{
						dict.AddValue(3, 1);
						exDrawType = config.Id == 2 ? ExDrawType.Dimming : ExDrawType.SSS;
						drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, exDrawType, random);
						param.NormalTimes = 0;
						if (config.Id == 2)
						{
							param.SpecialTimes = 0;
						}
					}
					else
					{
						bandEnd += config.SSOrangeHeroProp;
						if ((config.SSOrangeHeroProp != 0 && roll < bandEnd))
						{
							dict.AddValue(4, 1);
							drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, ExDrawType.SS, random);
						}
						else
						{
							bandEnd += config.OrangeHeroProp;
							if (config.OrangeHeroProp != 0 && roll < bandEnd)
							{
								dict.AddValue(5, 1);
								drawCard = Instance.Debug_Select(drawPool2[(int)Quality.Orange], drawnCardCounts, weights, ExDrawType.None, random);
							}
							else
							{
								bandEnd += config.QualityItemProp;
								if (config.QualityItemProp != 0 && roll < bandEnd)
								{
									dict.AddValue(6, 1);
									eqCount = 1;
									if (config.Id == 2)
									{
										eqId = ItemConfigCategory.Instance.GetUnitQualityItemByRaceAndQuality(UnitRace.Dimming, Quality.Orange);
										param.SpecialTimes = 0;
									}
									else
									{
										eqId = ItemConfigCategory.Instance.GetUnitQualityItemByRaceAndQuality(race, Quality.Orange);
									}
								}
								else
								{
									bandEnd += config.OrangeChipProp;
									if ((config.OrangeChipProp != 0 && roll < bandEnd) ||
										(param.SpecialGuard != 0 && param.SpecialTimes >= param.SpecialGuard))
									{
										if (config.OrangeChipProp != 0 && roll < bandEnd)
										{
											dict.AddValue(7, 1);
										}
										else
										{
											dict.AddValue(10, 1);
										}

										eqCount = config.OrangeChipCount;
										if (config.Id == 2)
										{
											eqId = ItemConfigCategory.Instance.GetRandomDimmingSoulStone(random);
											param.SpecialTimes = 0;
										}
										else
										{
											eqId = ItemConfigCategory.Instance.GetRaceSoulStone(race, Quality.Orange);
										}
									}
									else
									{
										bandEnd += config.PurpleHeroProp;
										if (config.PurpleHeroProp != 0 && roll < bandEnd)
										{
											dict.AddValue(8, 1);
											drawQuality = (int)Quality.Purple;
											drawCard = Instance.Debug_Select(drawPool2[drawQuality], drawnCardCounts, null, ExDrawType.None, random);
										}
										else
										{
											bandEnd += config.PurpleChipProp;
											if (config.PurpleChipProp != 0 && roll <= totalProp)
											{
												dict.AddValue(9, 1);
												eqCount = config.PurpleChipCount;
												eqId = ItemConfigCategory.Instance.GetRaceSoulStone(race, Quality.Purple);
											}
										}
									}
								}
							}
						}
					}
				}

				if (times > 1)
				{
					if (drawnCardCounts == null)
					{
						drawnCardCounts = Pools.GetDict<int, int>();
					}

					drawnCardCounts.AddValue(drawCard, 1);
				}

			}

			Pools.Release(drawnCardCounts);
		}
		#endregion
		
		#region 好友招募 (Friend Draw)
		public void Debug_DrawFriend(int times)
		{
			// A normal guard of 0 turns the normal guard off, so friend ten-draws get only the
			// orange cap and the per-type weights.
			DrawParam param = new DrawParam(0, 0);
			var nums = new int[10];
			var exDrawTypes = new ExDrawType[10];
			var log = string.Empty;

			Dictionary<int, int> dict = new Dictionary<int, int>() { { 0, 0 }, { 1, 0 }, { 2, 0 }, { 3, 0 } };
			Dictionary<ExDrawType, int> dictEx = new Dictionary<ExDrawType, int>();

			for (int i = 0; i < times; i++)
			{
				param.MaxQuality = (int)Quality.Orange;
				log += TryDebugDraw(ref param, i * 10, nums, exDrawTypes, DrawType.Friend);

				// count
				for (int j = 0; j < nums.Length; j++)
				{
					dict.AddValue(nums[j], 1);
					if (nums[j] < 66 && nums[j].IsQualityGreaterOrEqual(Quality.Orange))
					{
						dictEx.AddValue(exDrawTypes[j], 1);
					}
				}
			}

			int total = times * 10;

			Log.Warning(log);
			Log.Warning($"{times * 10}次友情招募结果:");
			foreach (var kv in dict)
			{
				var tipLog = $"{GetQualityTip((Quality)kv.Key)}共{kv.Value}次，几率为：{100f * kv.Value / total}%";

				if (kv.Key < 66 && kv.Key.IsQualityGreaterOrEqual(Quality.Orange))
				{
					tipLog += "\t";
					foreach (ExDrawType exDrawType in Enum.GetValues(typeof(ExDrawType)))
					{
						if (dictEx.ContainsKey(exDrawType))
						{
							int count = dictEx[exDrawType];
							tipLog += $"{GetExtDrawTypeTip(exDrawType)}:{count}次|{100f * count / kv.Value}%  ";
						}
					}
				}

				Log.Warning(tipLog);
			}
		}
		#endregion
		
		#region 通用测试方法
		/// <summary>
		/// The item id is the base plus the race enum value, so each race gets its own stone id.
		/// </summary>
		public void Debug_SoulStone(int times, UnitRace race = UnitRace.None) => DoDebug_SoulStone(times, 1810 + (int)race);

		public void Debug_SpecialSoulStone(int times, UnitRace race = UnitRace.None) => DoDebug_SoulStone(times, 1790 + (int)race);

		public void DoDebug_SoulStone(int times, int itemId)
		{
			ItemConfig itemConfig = ItemConfigCategory.Instance.Get(itemId);
			if (itemConfig == null || itemConfig.ItemType != ItemType.SoulStone)
			{
				Log.Error($"调试了错误的物品ID: {itemId}");
				return;
			}

			var quality = itemConfig.Quality;

			// Only the exact item id 1810 gets the dimming miss rule and the miss counting in the
			// loop.
			bool isN = itemConfig.Id == 1810;
			int dimmingIndex = -1;          // 是否使用光暗伙伴的标志位
			int dimmingMissTimes = 0;       // 几次没出光暗了
			List<List<int>> pools = new List<List<int>>();    // 其中一个池子的几率
			List<int> proportion = new List<int>();             // 第一个池子占几率
			List<int> pool;                                     // 获取池子
			// maxProp is a budget of 10000: each configured band with a non-empty pool is carved
			// out of it, and the rest goes to the stone's own quality pool. Blue 2000, SS 500 and
			// SSS 100 would leave 7400. A band whose pool is empty takes nothing.
			int maxProp = 10000;
			int blueProp = itemConfig.Other.QueryInt("BlueProp");
			if (blueProp > 0)
			{
				pool = PlayerExtension.GetSoulStonePool(true, (int)Quality.Purple, itemConfig.ChildType);
				if (pool != null && pool.Count > 0)
				{
					maxProp -= blueProp;
					proportion.Add(blueProp);
					pools.Add(pool);
				}
			}

			int prop = itemConfig.Other.QueryInt("SSProp");
			if (prop > 0)
			{
				pool = PlayerExtension.GetSoulStonePool(true, (int)Quality.Orange, itemConfig.ChildType, ExDrawType.SS);
				if (pool != null && pool.Count > 0)
				{
					maxProp -= prop;
					proportion.Add(prop);
					pools.Add(pool);
				}
			}

			prop = itemConfig.Other.QueryInt("SSSProp");
			if (prop > 0)
			{
				pool = PlayerExtension.GetSoulStonePool(true, (int)Quality.Orange, itemConfig.ChildType, ExDrawType.SSS);
				if (pool != null && pool.Count > 0)
				{
					maxProp -= prop;
					proportion.Add(prop);
					pools.Add(pool);
				}
			}

			prop = itemConfig.Other.QueryInt("DimmingProp");
			if (prop > 0)
			{
				pool = PlayerExtension.GetSoulStonePool(true, (int)Quality.Orange, itemConfig.ChildType, ExDrawType.Dimming);
				if (pool != null && pool.Count > 0)
				{
					// dimmingIndex records where the dimming band sits in proportion, so the loop
					// can switch it on and off in place.
					dimmingIndex = proportion.Count;
					maxProp -= prop;
					proportion.Add(prop);
					pools.Add(pool);
				}
			}

			// When the carved bands use the whole budget or more, the base pool is left out.
			if (maxProp > 0)
			{
				pool = PlayerExtension.GetSoulStonePool(true, quality, itemConfig.ChildType);
				if (pool != null && pool.Count > 0)
				{
					proportion.Add(maxProp);
					pools.Add(pool);
				}
			}

			// With no usable band, Select would have nothing to pick from, so the run stops here.
			if (proportion.Count == 0)
			{
				Log.Error($"[{itemId}] 没有可以用的灵魂石卡池，请检查！");
				return;
			}

			Dictionary<int, int> dict = new Dictionary<int, int>();
			Dictionary<ExDrawType, int> dictEx = new Dictionary<ExDrawType, int>();
			var logFrom = string.Empty;
			int total = times;
			// Card weights come from the table at the largest configured draw count.
			var weightsDict = DrawUnitPropConfigCategory.Instance.GetDrawWeights(DrawUnitPropConfigCategory.Instance.MaxDrawCount, (int)Quality.Orange);
			for (int i = 0; i < total; i++)
			{
				// For this item the dimming band has weight 0 until more than 10 draws in a row
				// have missed Demigod and Darkin. The 11th miss reopens it on the next draw, and a
				// hit closes it again.
				if (isN && dimmingIndex >= 0 && proportion.Count > dimmingIndex)
				{
					if (dimmingMissTimes > 10)
					{
						proportion[dimmingIndex] = itemConfig.Other.QueryInt("DimmingProp");
					}
					else
					{
						proportion[dimmingIndex] = 0;
					}
				}

				// A pool is picked by the band weights, then one card from it with no repeat
				// penalty and ExDrawType.All.
				var selectedPool = pools[RandomX.I.Select(proportion)];
				var cardId = Instance.Debug_Select(selectedPool, null, weightsDict, ExDrawType.All);
				var unitConfig = UnitConfigCategory.Instance.Get(cardId);
				var unitQuality = unitConfig.Quality;
				// Results are counted by card quality, so the report shows a quality distribution
				// rather than per-card counts.
				dict.AddValue(unitQuality, 1);
				if (unitQuality.IsQualityGreaterOrEqual(Quality.Orange))
				{
					var unitEx = unitConfig.GetUnitExDrawType();
					logFrom += $"\n[第{i + 1}抽]获得 {GetExtDrawTypeTip(unitEx)} 卡牌[{UnitHelper.Instance.GetUnitTopName(cardId)}] {(unitEx == ExDrawType.Dimming ? "***************" : "")}";
					dictEx.AddValue(unitConfig.GetUnitExDrawType(), 1);
				}

				// Any card whose race is Demigod or Darkin resets the miss count; every other card
				// adds one.
				if (isN)
				{
					var unitRace = UnitConfigCategory.Instance.GetUnitRace(cardId);
					if (unitRace == UnitRace.Demigod || unitRace == UnitRace.Darkin)
					{
						dimmingMissTimes = 0;
					}
					else
					{
						dimmingMissTimes += 1;
					}
				}
			}

			Log.Warning(logFrom);
			Log.Warning($"{total}次 [{itemId}] 招募结果:");
			foreach (var kv in dict)
			{
				var tipLog = $"{GetQualityTip((Quality)kv.Key)}共{kv.Value}次，几率为：{100f * kv.Value / total}%";

				if (kv.Key < 66 && kv.Key.IsQualityGreaterOrEqual(Quality.Orange))
				{
					tipLog += "\t";
					foreach (ExDrawType exDrawType in Enum.GetValues(typeof(ExDrawType)))
					{
						if (dictEx.ContainsKey(exDrawType))
						{
							int count = dictEx[exDrawType];
							tipLog += $"{GetExtDrawTypeTip(exDrawType)}:{count}次|{100f * count / kv.Value}%  ";
						}
					}
				}

				Log.Warning(tipLog);
			}
		}
		
		/// <summary>
		/// 测试晶核保底
		/// </summary>
		public void Debug_RaceDrawAccu(int times, UnitRace race = UnitRace.Human)
		{
			Dictionary<int, int> dict = new Dictionary<int, int>();
			Dictionary<ExDrawType, int> dictEx = new Dictionary<ExDrawType, int>();
			RandomX random = RandomX.I;
			for (int i = 0; i < times; i++)
			{
				// 模拟抽卡 
				var isDimmingRace = CollectionUtil.Instance.IsDimmingRace(race);
				// For a dimming race, a roll under 70 out of 100 gives the fixed item id;
				// otherwise, and always for other races, RaceDrawAccu picks a hero.
				var givesDimmingItem = isDimmingRace && random.Next(100) < 70;
				int id = 0;

				// 70%概率出光暗道具
				if (givesDimmingItem)
				{
					// This id is recorded like a card and reported as an item, because no
					// UnitConfig is found for it.
					id = 1520;    
				}
				else
				{
					// 30%概率出种族的橙卡，其中光暗的光暗伙伴概率更低
					id = Instance.RaceDrawAccu( null, (int)race, true, random);
				}

				if (!dict.ContainsKey(id))
				{
					dict[id] = 0;
				}

				dict[id]++;
			}

			Log.Warning($"{times}次 [{race}] 晶核招募结果:");
			int unitCount = 0;
			foreach (var kv in dict)
			{
				UnitConfig config = UnitConfigCategory.Instance.Get(kv.Key);
				if (config != null)
				{
					unitCount += kv.Value;
					ExDrawType exDrawType = config.GetUnitExDrawType();
					if (!dictEx.ContainsKey(exDrawType))
					{
						dictEx[exDrawType] = 0;
					}
					dictEx[exDrawType] += kv.Value;
				}
			}
			// Every id without a UnitConfig, including the fixed item and any failed pick, counts
			// as an item: times minus heroes.
			int itemCount = times - unitCount;
			foreach (var kv in dict)
			{
				UnitConfig config = UnitConfigCategory.Instance.Get(kv.Key);
				if (config != null)
				{
					var unitEx = config.GetUnitExDrawType();
					// Each hero's share is over heroes only, not all draws, computed in Fix64.
					Log.Warning($"{GetExtDrawTypeTip(unitEx)} [{UnitHelper.Instance.GetUnitTopName(kv.Key)}]： {kv.Value}次|{Fix64.New(kv.Value) * 100 / unitCount}%");
				}
				else
				{
					Log.Warning($"道具 [{kv.Key}]： {kv.Value}次");
				}
			}
			Log.Warning($"英雄次数:{unitCount}|{Fix64.New(unitCount) * 100 / times}%  道具次数:{itemCount}|{Fix64.New(itemCount) * 100 / times}%");
			if (unitCount > 0)
			{
				var tipLog = string.Empty;
				foreach (ExDrawType exDrawType in Enum.GetValues(typeof(ExDrawType)))
				{
					if (dictEx.ContainsKey(exDrawType))
					{
						int count = dictEx[exDrawType];
						tipLog += $"{GetExtDrawTypeTip(exDrawType)}:{count}次|{100f * count / unitCount}%  ";
					}
				}
				Log.Warning(tipLog);
			}
		}

		/// <summary>
		/// 随机选择(开发测试使用，不区分玩家)
		/// </summary>
		public int Debug_Select(List<int> pool, Dictionary<int, int> cards, Dictionary<int, int> props, ExDrawType exDrawType = ExDrawType.None, RandomX random = null, HashSet<int> exclude = null, Dictionary<int, int> extProps = null)
		{
			// Passes a null player, so Select applies no player-specific disable checks beyond
			// what IsUnitDisable does with null.
			return Instance.Select(null, pool, cards, props, exDrawType, random, exclude, extProps);
		}

		/// <summary>
		/// 按招募类型随机一个最高品质的扩展类型
		/// </summary>
		public ExDrawType GetMaxExDrawType(DrawType drawType, RandomX random = null)
		{
			// The props are indexed by ExDrawType value, so the chosen index is cast straight to
			// the enum. A generator must be passed, as random is used without a null check.
			int[] props = DrawPropConfigCategory.Instance.GetCommonProps((int)drawType);
			return (ExDrawType)random.Select(props, -1);
		}

		/// <summary>
		/// Maps the four star qualities to star labels; any other value prints the enum name, or
		/// the number for values outside the enum.
		/// </summary>
		public string GetQualityTip(Quality quality)
		{
			string tip = string.Empty;
			switch (quality)
			{
				case Quality.Green:
					tip = "2星";
					break;
				case Quality.Blue:
					tip = "3星";
					break;
				case Quality.Purple:
					tip = "4星";
					break;
				case Quality.Orange:
					tip = "5星";
					break;
				default:
					tip = quality.ToString();
					break;
			}

			return tip;
		}

		/// <summary>
		/// Every type without its own case, including None, is labeled epic.
		/// </summary>
		public string GetExtDrawTypeTip(ExDrawType exDrawType)
		{
			string tip = string.Empty;
			switch (exDrawType)
			{
				case ExDrawType.SS:
					tip = "<传说5星>";
					break;
				case ExDrawType.SSS:
					tip = "<**神话5星**>";
					break;
				case ExDrawType.Dimming:
					tip = "<光暗5星>";
					break;
				case ExDrawType.Special:
					tip = "<**特殊5星**>";
					break;
				default:
					tip = "<史诗5星>";
					break;
			}

			return tip;
		}

		/// <summary>
		/// Every type without its own case, including None and Race, is labeled as the time draw.
		/// </summary>
		public string GetDrawTypeTip(DrawType drawType)
		{
			string tip = string.Empty;
			switch (drawType)
			{
				case DrawType.Normal:
					tip = "普通招募";
					break;
				case DrawType.Friend:
					tip = "好友招募";
					break;
				case DrawType.Score:
					tip = "积分招募";
					break;
				case DrawType.Theme:
					tip = "主题招募";
					break;
				default:
					tip = "时光招募";
					break;
			}

			return tip;
		}

		/// <summary>
		/// 模拟一次十连招募，返回抽到5星卡牌的日志
		/// </summary>
		public string TryDebugDraw(ref DrawParam param, int totalTimes, int[] cards, ExDrawType[] exDrawTypes, DrawType drawType, UnitRace race = UnitRace.None)
		{
			var log = string.Empty;
			// count is fixed at 10, so cards and exDrawTypes must hold at least ten slots; PreDraw
			// fills every slot first.
			int count = 10;
			ExDrawType exDrawType;
			var random = RandomX.I;
			// PreDraw settles each slot's quality or fixed card id and its extended type, and
			// advances param's counters, before any card is chosen.
			Instance.PreDraw(ref param, cards, exDrawTypes, drawType, random);
			var drawPool = PlayerExtension.GetDrawPool(true, race);
			var weights = DrawUnitPropConfigCategory.Instance.GetDrawWeights(totalTimes, (int)Quality.Orange, drawType);
			Dictionary<int, int> drawnCardCounts = null;
			for (int i = 0; i < count; i++)
			{
				int index = i + 1;
				exDrawType = exDrawTypes[i];
				int drawCard = 0;
				int drawQuality = 0;
				// A value of 66 or more is a card id already chosen by PreDraw and is kept as is;
				// smaller values are quality levels that still need a card.
				if (cards[i] >= 66)
				{
					drawCard = cards[i];
				}
				else
				{
					drawQuality = cards[i];
					// An orange slot draws from the orange pool filtered by its extended type. A
					// result of 0 means nothing matched, so the error is logged and the slot falls
					// back to purple.
					if (drawQuality.IsQualityGreaterOrEqual(Quality.Orange))
					{
						drawCard = Instance.Debug_Select(drawPool[drawQuality], drawnCardCounts, weights, exDrawType, random);
						if (drawCard == 0)
						{
							Log.Error($"***{drawType}没有{GetQualityTip((Quality)drawQuality)}-{GetExtDrawTypeTip(exDrawType)}卡池***");
							drawQuality = (int)Quality.Purple;
						}
					}

					// Covers both the non-orange slots and orange slots that fell back to purple.
					if (drawCard == 0)
					{
						drawCard = Instance.Debug_Select(drawPool[drawQuality], drawnCardCounts, weights, exDrawType, random);
					}

					// Each drawn card is recorded so later slots in the same ten-draw get lower
					// weight for it: 20% per earlier copy.
					if (count > 1)
					{
						if (drawnCardCounts == null)
						{
							drawnCardCounts = Pools.GetDict<int, int>();
						}

						drawnCardCounts.AddValue(drawCard, 1);
					}
				}

				// Only orange-or-better results are logged, with the overall draw number; a card
				// whose own type differs from the slot's requested type is flagged.
				if (drawQuality.IsQualityGreaterOrEqual(Quality.Orange))
				{
					log += $"\n[第{index + totalTimes}抽]获得{GetExtDrawTypeTip(exDrawType)}卡牌[{UnitHelper.Instance.GetUnitTopName(drawCard)}]";
					UnitConfig unitConfig = UnitConfigCategory.Instance.Get(drawCard);
					if (unitConfig.GetUnitExDrawType() != exDrawType)
					{
						log = log + "  不匹配招募类型[" + GetExtDrawTypeTip(unitConfig.GetUnitExDrawType()) + "]";
					}
				}
			}

			Pools.Release(drawnCardCounts);
			return log;
		}

		/// <summary>
		/// 堡垒训练营抽奖测试
		/// </summary>
		public void Debug_CastleTrainCamp(int times, int drawNum, bool isLow)
		{
			// Each simulated draw picks one index into this config list; isLow chooses both the
			// list and its matching total weight.
			List<CastleTrainCampDrawConfig> configs = CastleTrainCampDrawConfigCategory.Instance.GetConfig(isLow);
			int total = 0;
			int prizeNum = 0;
			// total counts draws in the current averaging window, prizeNum counts grand prizes in
			// it and turnDraw counts draws since the last grand prize; GetDynamicProp uses all
			// three.
			int turnDraw = 0;
			int totalWeight = isLow ? CastleTrainCampDrawConfigCategory.Instance.LowTotalWeight : CastleTrainCampDrawConfigCategory.Instance.HighTotalWeight;
			Dictionary<int, int> dict = new Dictionary<int, int>();
			int grandPrizeIndex = 0;
			List<int> weights = new List<int>(configs.Count);
			for (int i = 0; i < times; i++)
			{
				for (int j = 0; j < drawNum; j++)
				{
					total++;
					turnDraw++;
					// Returns the grand-prize index right away when turnDraw hits the hard cap;
					// otherwise a weighted pick with the grand prize's weight scaled.
					int index = GetDynamicCastleTrainCampDrawIndex(configs, weights, totalWeight, total, prizeNum, turnDraw);
					CastleTrainCampDrawConfig config = configs[index];
					BonusInfo bonus = config.GetFirstBonus();
					// Rows with no first bonus are neither counted nor able to change the
					// grand-prize state.
					if (bonus != null)
					{
						dict.AddValue(index, 1);
						if (config.IsGrandPrize)
						{
							grandPrizeIndex = index;
							turnDraw = 0;
							prizeNum++;
							// After 21 grand prizes, total and prizeNum reset, starting a new
							// averaging window; turnDraw has already reset on the prize itself.
							if (prizeNum > 20)
							{
								total = 0;
								prizeNum = 0;
							}
						}
					}
				}
			}

			int drawTotal = times * drawNum;
			// Only the most recently drawn grand-prize index is reported; with several grand-prize
			// rows, the others appear only in the per-row lines.
			dict.TryGetValue(grandPrizeIndex, out int grandPrizeCount);
			Log.Error($"堡垒训练营抽奖测试:总次数{drawTotal} {times}次{drawNum}抽");
			Log.Error($"大奖抽出{grandPrizeCount}次 概率:{grandPrizeCount * 1f / drawTotal * 100f}");
			foreach (var kv in dict)
			{
				CastleTrainCampDrawConfig config = configs[kv.Key];
				Log.Error($"道具:index:{kv.Key} id:{config.BonusId1} num:{config.BonusNum1} 抽出:{kv.Value}次 概率:{kv.Value * 1f / drawTotal * 100f}");
			}
		}
		
		/// <summary>
		/// 宝箱抽奖测试，需要依托在线玩家
		/// </summary>
		/// <param name="guid">玩家guid</param>
		/// <param name="id">宝箱(礼包)ID</param>
		/// <param name="amount">开启次数</param>
		public void Debug_UseBox(string guid, int id, int amount)
		{
			// The box logic needs a live role, so the player must be online under this guid.
			var player = PlayerComponent.Instance.Get(RadixHelper.UID(guid));
			if (player == null)
			{
				Log.Error("玩家不存在或不在线，该功能需要依托玩家账号进行测试");
				return;
			}

			var role = player.Role;
			// With this flag false, the space-based batching below is skipped and only the
			// limited-prize chunking applies.
			bool notResetAmount = false; // 是否将各使用次数reset（默认不重置）
			Dictionary<int, int> dict = new Dictionary<int, int>();
			//宝箱的物品信息
			var boxGroup = BoxConfigCategory.Instance.GetConfig(id);
			if (boxGroup == null)
			{
				Log.Error($"宝箱[{id}]不存在");
				return;
			}

			// groupTimes is the number of picks per box opened, so each open contributes
			// groupTimes selections.
			var groupTimes = 1;
			if (boxGroup != null && boxGroup.Count > 0)
			{
				groupTimes = boxGroup.Count;
			}

			
			var weights = Pools.GetList<int>();
			var boxConfigs = boxGroup.GetItems();
			bool isLimitedBigPrize = false;
			// The random-limit record is cleared before weights are built, so limits start fresh
			// for the test; it is cleared again at the end because the loop writes to it.
			role.DrawInfo.BoxRandomRecord = new DData(); // 清除剩余数量记录
			// Weights are built for up to 10 opens; isLimitedBigPrize comes back set when the box
			// has a limited prize, which switches the loop to chunks.
			role.GetRandomBoxWeights(boxConfigs, weights, ref isLimitedBigPrize, true, Math.Min(amount, 10));

			int spaceLastTime = 0;  // 上一次
			int giveRealTimes = amount;
			// i advances by giveRealTimes each pass. Without a limited prize, one pass picks
			// amount * groupTimes times; with one, chunks of at most 10 opens run and weights are
			// rebuilt in between.
			for (int i = 0; i < amount;)
			{
				if (notResetAmount)
				{
					var space = role.GetUsedSpace();
					if (space >= 500 )
					{
						break;
					}
					
					// This branch runs only when notResetAmount is set; its batch sizes follow the
					// role's used space up to 500.
					if (isLimitedBigPrize)
					{
						giveRealTimes = Math.Min((amount - i),10);
						spaceLastTime = space;
					}
					if (spaceLastTime<space)
					{
						giveRealTimes = Math.Min(amount-i,(int)Math.Ceiling((500-space)*1f/groupTimes));
						spaceLastTime = space;
					}
					else
					{
						giveRealTimes = Math.Min(amount-i,giveRealTimes*2);
					}
				}
				else if (isLimitedBigPrize)
				{
					// Limited prizes are drawn in chunks of at most 10 opens, so the rebuilt
					// weights can reflect prizes already drawn.
					giveRealTimes = Math.Min(amount - i, 10);
				}
				
				
				
				// SelectMulti returns a map from config index to how many times it was picked; a
				// null result ends the test and returns the pooled list.
				var indexCount = RandomX.I.SelectMulti(weights, giveRealTimes * groupTimes);
				if (indexCount == null)
				{
					role.LogError($"Can't random select box item of {id}");
					Pools.Release(weights);
					return;
				}

				foreach (var kv in indexCount)
				{
					var cfg = boxConfigs[kv.Key];
					dict.AddValue(cfg.Id, kv.Value);
					// A drawn limited prize writes its limit into the record, which the rebuilt
					// weights read on the next chunk.
					if (cfg.RandomLimit != 0)
					{
						role.DrawInfo.BoxRandomRecord.SetInt(cfg.RandomRecordId.ToString(), cfg.RandomLimit);
					}
				}

				i += giveRealTimes;

				// Weights are rebuilt only between chunks and only while draws remain.
				if (isLimitedBigPrize && i < amount)
				{
					role.GetRandomBoxWeights(boxConfigs, weights, ref isLimitedBigPrize, true, Math.Min(amount-i,10));
				}
			}

			Pools.Release(weights);

			role.DrawInfo.BoxRandomRecord = new DData(); // 清除剩余数量记录

			var total = 0;
			// The expected rate of each row is its weight over the sum of all weights; the
			// observed rate is over amount * groupTimes picks.
			foreach (var boxItem in boxConfigs)
			{
				total += boxItem.Weight;
			}

			Log.Error($"宝箱抽奖测试:总次数{amount} 总权重{total} 该测试会重置玩家宝箱次数限制记录");
			foreach (var g in boxConfigs)
			{
				dict.TryGetValue(g.Id, out var num);
				if (g.RandomLimit > 0)
				{
					Log.Error($"*** 大奖 物品:{g.ClassId} 数量:{g.Amount} 次数:{num} 概率:{num * 1f / (amount * groupTimes) * 100f}% 权重{g.Weight} 期望概率{g.Weight * 1f / total * 100f}% 限制数量{g.RandomLimit}***");
				}
				else
				{
					Log.Error($"物品:{g.ClassId} 数量:{g.Amount} 次数:{num} 概率:{num * 1f / (amount * groupTimes) * 100f}% 权重{g.Weight} 期望概率{g.Weight * 1f / total * 100f}%");
				}
			}
		}
		#endregion

		#region Private Method
		/// <summary>
		/// 抽卡几率预先计算（Pre计算可以得出抽卡几率）
		/// </summary>
		/// <param name="param">保底参数</param>
		/// <param name="cards">用于返回预先计算的结果</param>
		/// <param name="type">抽卡类型</param>
		/// <param name="random">随机数</param>
		/// <returns>各类保底触发的位置</returns>
		public DrawResult PreDraw(ref DrawParam param, int[] cards, ExDrawType[] exDrawTypes, DrawType type, RandomX random = null)
		{
			// result records the 1-based slot where each guard fired, with 0 meaning it did not
			// fire this batch.
			var result = new DrawResult();

			var purpleCount = 0;
			var orangeCount = 0;

			if (random == null)
			{
				random = RandomX.I;
			}

			var length = cards.Length;
			// 任务
			if (param.TaskSpecialTenDraw)
			{
				// A task ten-draw starts orangeCount at 4, past the cap of 3 used below, so the regular
				// guards are skipped and random oranges are turned into purple; four slots stay
				// fixed orange.
				orangeCount += 4;
			}

			// 靠前十抽保底处理
			if (param.SpecialCard > 0)
			{
				// If the special counter will reach its guard within this batch, one orange slot
				// is reserved up front, so one fewer random orange fits under the cap of 3.
				if ((param.SpecialTimes + length) >= param.SpecialGuard)
				{
					orangeCount++;
				}
			}

			for (int i = 0; i < length; i++)
			{
				// Every counter goes up by one per slot before any check, so a guard of 20 fires
				// on the slot where the 20th draw since the reset lands.
				exDrawTypes[i] = ExDrawType.None;
				param.SpecialTimes += 1;
				param.NormalTimes += 1;
				param.OrangeSSSTimes += 1;
				param.OrangeSSTimes += 1;
				param.DimmingTimes += 1;

				// 任务直接保底橙
				if (param.TaskSpecialTenDraw)
				{
					// In a task ten-draw the listed slots are forced to MaxQuality with a random
					// top type; every other slot skips the guards and goes straight to the
					// weighted roll.
					if (ListHelper.Contains(param.TaskSpecialIndexArr, i))
					{
						exDrawTypes[i] = GetMaxExDrawType(type, random);
						result.GuardNormal = i + 1;
						cards[i] = (int)Quality.Orange;

						AfterPreDrawType(ref param, param.MaxQuality, exDrawTypes[i]);
						continue;
					}
				}
				else
				{
					//靠前十抽保底紫 有特殊伙伴用特殊伙伴保底，普通保底只能紫开
					if (param.SpecialCard > 0 && param.SpecialTimes >= param.SpecialGuard && result.GuardSpecial == 0)
					{
						// The special card guard fires at most once per batch, because
						// GuardSpecial is checked for 0, and it places the card id itself in the
						// slot.
						result.GuardSpecial = i + 1;
						param.SpecialTimes = 0;
						cards[i] = param.SpecialCard;
						var unitConfig = UnitConfigCategory.Instance.Get(param.SpecialCard);
						if (unitConfig == null)
						{
							continue;
						}
						exDrawTypes[i] = unitConfig.GetUnitExDrawType();
						AfterPreDrawType(ref param, unitConfig.Quality, exDrawTypes[i]);
						continue;
					}

					// Guards are tried only while fewer than 3 oranges are placed and MaxQuality
					// reaches orange, in a fixed order: normal, dimming, mythic guard, mythic
					// boost roll, legend guard. The first match takes the slot.
					if (orangeCount < 3)
					{
						if (param.MaxQuality.IsQualityGreaterOrEqual(Quality.Orange))
						{
							//抽奖保底
							if (param.NormalGuard > 0 && param.NormalTimes >= param.NormalGuard)
							{
								// The normal guard places MaxQuality with a random top type from
								// GetMaxExDrawType, which may itself be dimming or mythic and so
								// reset those counters too.
								orangeCount++;
								exDrawTypes[i] = GetMaxExDrawType(type, random);
								result.GuardNormal = i + 1;
								cards[i] = param.MaxQuality;

								AfterPreDrawType(ref param, param.MaxQuality, exDrawTypes[i]);
								continue;
							}

							//光暗保底
							if (param.DimmingGuard > 0 && param.DimmingTimes >= param.DimmingGuard)
							{
								orangeCount++;
								exDrawTypes[i] = ExDrawType.Dimming;
								result.Dimming = i + 1;
								cards[i] = param.MaxQuality;

								AfterPreDrawType(ref param, param.MaxQuality, exDrawTypes[i]);
								continue;
							}

							//橙神
							if (param.OrangeSSSGuard > 0 && param.OrangeSSSTimes >= param.OrangeSSSGuard)
							{
								orangeCount++;
								exDrawTypes[i] = ExDrawType.SSS;
								result.OrangeSSS = i + 1;
								cards[i] = param.MaxQuality;

								AfterPreDrawType(ref param, param.MaxQuality, exDrawTypes[i]);
								continue;
							}

							// The mythic boost is a per-slot roll of OrangeSSSProps out of 100;
							// AfterPreDrawType sets it back to 0 once a mythic or dimming result
							// lands.
							if (param.OrangeSSSProps > 0 && random.Next(100) < param.OrangeSSSProps)
							{
								orangeCount++;
								exDrawTypes[i] = ExDrawType.SSS;
								result.OrangeSSS = i + 1;
								cards[i] = param.MaxQuality;

								AfterPreDrawType(ref param, param.MaxQuality, exDrawTypes[i]);
								continue;
							}

							//橙卡
							if (param.OrangeSSGuard > 0 && param.OrangeSSTimes >= param.OrangeSSGuard)
							{
								orangeCount++;
								exDrawTypes[i] = ExDrawType.SS;
								result.OrangeSS = i + 1;
								cards[i] = param.MaxQuality;

								AfterPreDrawType(ref param, param.MaxQuality, exDrawTypes[i]);
								continue;
							}
						}
					}
				}
				
				// 按权重随机品质
				var info = RandomDrawQuality(ref param, random, type, param.NormalTimes);
				// The weight table is chosen by NormalTimes, so quality odds can change as draws
				// pile up since the last orange.
				var drawQuality = info.Item1;
				var drawEx = info.Item2;

				//普通抽删除碎片
				if (param.SpecialCard > 0 && drawQuality == param.SpecialCard)
				{
					// A rolled special card counts as an orange: once 3 are placed, and for any
					// type but Score, it is turned into purple.
					if (orangeCount >= 3 && type != DrawType.Score)
					{
						drawQuality = (int)Quality.Purple;
						drawEx = ExDrawType.None;
						purpleCount++;
						AfterPreDrawType(ref param, drawQuality, drawEx);
					}
					else
					{
						orangeCount++;
						param.SpecialTimes = 0;

						var unitConfig = UnitConfigCategory.Instance.Get(param.SpecialCard);
						if (unitConfig != null)
						{
							AfterPreDrawType(ref param, unitConfig.Quality, unitConfig.GetUnitExDrawType());
						}
					}
				}
				else
				{
					// A rolled quality above MaxQuality is capped to it before the orange cap
					// runs.
					if (drawQuality.IsQualityGreater(param.MaxQuality))
					{
						drawQuality = param.MaxQuality;
					}

					if (drawQuality.IsQualityGreaterOrEqual(Quality.Orange))
					{
						// At most 3 oranges per ten-draw for every type except Score: a fourth
						// rolled orange becomes purple with no extended type.
						if (orangeCount >= 3 && type != DrawType.Score)
						{
							drawQuality = (int)Quality.Purple;
							drawEx = ExDrawType.None;
						}
						else
						{
							orangeCount++;
						}
					}

					if (drawQuality == (int)Quality.Purple)
					{
						purpleCount++;
					}

					// The purple rule is checked only on the last slot and only when no orange or
					// purple came up in the whole batch.
					if (param.AccuPurple && i == length - 1)
					{
						if (orangeCount == 0 && purpleCount == 0 && param.MaxQuality.IsQualityGreaterOrEqual(Quality.Purple))
						{
							drawQuality = (int)Quality.Purple;
							drawEx = ExDrawType.None;
							purpleCount++;
						}
					}

					AfterPreDrawType(ref param, drawQuality, drawEx);
				}

				// Slots that reach this point store a quality level, never a card id, except a
				// rolled special card, which stores its id.
				cards[i] = drawQuality;
				exDrawTypes[i] = drawEx;
			}

			return result;
		}

		private void AfterPreDrawType(ref DrawParam param, int quality, ExDrawType exDrawType)
		{
			// Results below orange leave every counter running, so purples never delay a guard.
			if (quality.IsQualitySmaller(Quality.Orange))
			{
				return;
			}

			// A mythic result restarts the mythic and legend counters and drops any boost; a
			// dimming result restarts those plus its own counter. Each reset applies only while
			// its guard is above 0.
			if (param.OrangeSSSGuard > 0 && exDrawType == ExDrawType.SSS)
			{
				param.OrangeSSSTimes = 0;
				param.OrangeSSSProps = 0;
				param.OrangeSSTimes = 0;
			}

			if (param.OrangeSSGuard > 0 && exDrawType == ExDrawType.SS)
			{
				param.OrangeSSTimes = 0;
			}

			if (param.DimmingGuard > 0 && exDrawType == ExDrawType.Dimming)
			{
				param.DimmingTimes = 0;
				param.OrangeSSSTimes = 0;
				param.OrangeSSSProps = 0;
				param.OrangeSSTimes = 0;
			}

			// With a normal guard set, any orange-or-better result restarts the normal counter,
			// whatever its type.
			if (param.NormalGuard > 0)
			{
				param.NormalTimes = 0;
			}
		}

		/// <summary>
		/// 按招募类型的品质权重随机品质和扩展类型
		/// </summary>
		internal static (int, ExDrawType) RandomDrawQuality(ref DrawParam param, RandomX random, DrawType type, int index)
		{
			// Select returns an index into the quality weight row; indices past orange encode an
			// extended type as the offset above orange.
			int[] weights = DrawPropConfigCategory.Instance.GetWeights((int)type, index);
			ExDrawType exDrawType = ExDrawType.None;
			int quality = random.Select(weights, -1);
			int maxQuality = (int)Quality.Orange;
			// Index orange + k becomes an orange with ExDrawType k, so the row's tail holds one
			// weight per extended type.
			if (quality > maxQuality)
			{
				exDrawType = (ExDrawType)(quality - maxQuality);
				quality = maxQuality;
				// A special result becomes the special card's id when one is set; otherwise it
				// drops to a plain orange with no extended type.
				if (exDrawType == ExDrawType.Special)
				{
					if (param.SpecialCard > 0)
					{
						quality = param.SpecialCard;
					}
					else
					{
						exDrawType = ExDrawType.None;
					}
				}
			}

			return (quality, exDrawType);
		}

		/// <summary>
		/// 随机选择
		/// </summary>
		/// <param name="player">玩家</param>
		/// <param name="pool">池</param>
		/// <param name="cards">之前抽到过的卡牌及次数</param>
		/// <param name="props">每张牌对应的权重</param>
		/// <param name="random">随机数</param>
		/// <param name="exclude">排除ID集合</param>
		/// <param name="extProps">扩展解锁权重</param>
		/// <returns></returns>
		public int Select(Player player, List<int> pool, Dictionary<int, int> cards, Dictionary<int, int> props, ExDrawType exDrawType = ExDrawType.None, RandomX random = null, HashSet<int> exclude = null, Dictionary<int, int> extProps = null)
		{
			// With no exclude set given, the configured exclude set is used, so excluded ids are
			// always filtered.
			if (exclude == null)
			{
				exclude = DrawUnitPropConfigCategory.Instance.GetExclude();
			}

			// dict comes from a pool and is released after selection, so it must not outlive this
			// call.
			var dict = Pools.GetDict<int, int>();
			foreach (int id in pool)
			{
				if (exclude.Contains(id))
				{
					continue;
				}

				UnitConfig config = UnitConfigCategory.Instance.Get(id);
				if (config == null)
				{
					continue;
				}

				// Cards missing from config, flagged as draw-limited or disabled for this player
				// are skipped before any weight is given.
				if (config.IsLimitDraw)
				{
					continue;
				}

				if (UnitConfigCategory.Instance.IsUnitDisable(id, player))
				{
					continue;
				}

				// 默认可以抽到这张卡并随机权重
				if (config.Quality.IsQualityGreaterOrEqual(Quality.Orange))
				{
					// 橙神需要检查是否可被抽取
					if (!config.IsMatchExDrawType(exDrawType))
					{
						continue;
					}

					// 配置
					if (props != null)
					{
						// Orange cards must match the requested extended type. With props given,
						// an orange card takes its configured weight or 0 when unlisted, so
						// unlisted oranges cannot be drawn. extProps is added only on a positive
						// base weight.
						if (props.TryGetValue(id, out int prop))
						{
							dict[id] = prop;

							// 扩展解锁权重
							if (prop > 0 && extProps != null && extProps.TryGetValue(id, out int extProp))
							{
								dict[id] += extProp;
							}
						}
						else
						{
							dict[id] = 0;
						}
					}
				}

				// Every card still without a weight gets 1000: all non-orange cards, and orange
				// cards when props is null.
				if (!dict.ContainsKey(id))
				{
					dict[id] = 1000;
				}
			}

			if (cards != null)
			{
				// 之前抽过的权重降低
				foreach (var kv in cards)
				{
					if (dict.TryGetValue(kv.Key, out var weight))
					{
						// Each earlier copy in cards cuts 20%, capped at 80%: weight 1000 drawn
						// twice becomes 1000 - 400 = 600, and five or more copies leave 200.
						int reducePercent = 20 * kv.Value;
						if (reducePercent > 80)
						{
							reducePercent = 80;
						}

						dict[kv.Key] = weight - (weight * reducePercent / 100);
					}
				}
			}

			// A null generator falls back to the shared RandomX.I.
			int result = (random ?? RandomX.I).Select(dict);
			Pools.Release(dict);
			return result;
		}

		#region 阵营招募保底
		/// <summary>
		/// 阵营晶核招募，从对应阵营的史诗池中随机一张
		/// </summary>
		/// <param name="player"></param>
		/// <param name="race"></param>
		/// <returns></returns>
		public int RaceDrawAccu(Player player, int race, bool isUnlockLeader, RandomX random)
		{
			// The race's props choose between a hero (index 0) and an item (index 1); an item is
			// logged as unconfigured and returns -1.
			var props = DrawHelper.Instance.GetRaceDrawAccuProp(race);
			int choice = random.Select(props, -1);
			if (choice == 1)
			{
				Log.Error($"晶核招募[{(UnitRace)race}] 招募到未配置的道具！");
				return -1;
			}

			const int quality = (int)Quality.Orange;
			ExDrawType exDrawType = ExDrawType.All;
			// Heroes come from the race's orange pool with any extended type allowed and weights
			// from the table at the largest draw count.
			var drawPool = PlayerExtension.GetDrawPool(isUnlockLeader, (UnitRace)race); 
			if (drawPool == null || !drawPool.ContainsKey(quality))
			{
				Log.Error($"晶核招募[{(UnitRace)race}] 不存在对应的史诗池, 解锁先锋|{isUnlockLeader}");
				return -1;
			}
			var weightsDict = DrawUnitPropConfigCategory.Instance.GetDrawWeights(DrawUnitPropConfigCategory.Instance.MaxDrawCount, quality);
			return DrawHelper.Instance.Select(player, drawPool[quality],
				null, weightsDict, exDrawType, random);
		}
		#endregion
		#endregion
		#region 主题活动扭蛋机测试接口

		/// <summary>
		/// 扭蛋机主题活动测试接口
		/// </summary>
		/// <param name="times">抽卡次数</param>
		/// <param name="themeId">活动ID，默认196</param>
		public void Debug_DrawThemeThrone(int times, int themeId = 0)
		{
			// A theme id of 0 resolves to the first config whose ThemeId is 196; if none exists it
			// stays 0 and the wish simulation reports the missing theme.
			if (themeId == 0)
			{
				// 示例配置ID，根据实际配置表调整
				foreach (ThemesConfig config in ThemesConfigCategory.Instance.Values)
				{
					if (config.ThemeId == 196)
					{
						themeId = config.Id;
						break;
					}
				}
			}
			 Debug_DrawThemeShape(times, themeId);
		}   
		
		/// <summary>
		/// 轮盘调试方法，用于统计批量抽奖概率
		/// </summary>
		/// <param name="times">抽卡次数总和</param>
		/// <param name="themeId">活动ID，默认214</param>
		public void Debug_DrawThemeWheel(int times, int themeId, int drawId, bool bigLimited)
		{
			// A non-positive count is refused, since every rate below divides by times.
			if (times <= 0)
			{
				Log.Error($"轮盘抽奖测试次数必须大于0");
				return;
			}

			// A theme id of 0 resolves to the first config whose ThemeId is 214.
			if (themeId == 0)
			{
				foreach (ThemesConfig config in ThemesConfigCategory.Instance.Values)
				{
					if (config.ThemeId == 214)
					{
						themeId = config.Id;
						break;
					}
				}
			}

			ThemesConfig drawTheme = ThemesConfigCategory.Instance.Get(themeId);
			if (drawTheme == null)
			{
				Log.Error($"未配置轮盘主题活动{themeId}");
				return;
			}

			// The wheel needs both the exchange category and the wheel category from this theme;
			// either missing ends the test.
			ThemeConfigCategory charmCategory = drawTheme.GetCategory2<ThemeConfigCategory>();
			ThemeWheelDrawConfigCategory wheelCategory = drawTheme.GetCategory3<ThemeWheelDrawConfigCategory>();
			if (charmCategory == null || wheelCategory == null)
			{
				Log.Error($"轮盘主题活动({drawTheme.Name}/{themeId})未配置轮盘奖池");
				return;
			}

			// 优先使用命令行指定的大奖，未指定时为了让离线包测试命令也可直接运行，则自动选择第一组可用大奖。
			ThemeWheelDrawConfig selectedReward = null;
			ThemeConfig matchedCharm = null;

			// 指定ID抽奖情况
			if (drawId > 0)
			{
				// An explicit id must name a big reward; its Group then picks the exchange row at
				// Index 0.
				selectedReward = wheelCategory.Get(drawId);
				if (selectedReward == null || !selectedReward.IsBigReward)
				{
					Log.Error($"轮盘主题活动({drawTheme.Name}/{themeId})未配置大奖{drawId}");
					return;
				}

				// Pool是玩家兑换阶段，不能用Pool作为Theme的查询条件。
				// wheel配置的Group等于ThemeConfig.WheelGroup，兑换关系位于Index=0。
				matchedCharm = charmCategory.GetConfig(selectedReward.Group, 0);
			}
			else
			{
				// 未指定ID时，则使用第一组可用的，方便离线包调试
				Dictionary<int, ThemeConfig> charmConfigsByPool = charmCategory.GetConfigs(0);
				// Without an id, the first exchange row whose group has a big reward is used;
				// matchedCharm can be left on a row with none, which the check below catches
				// because selectedReward stays null.
				if (charmConfigsByPool != null)
				{
					foreach (var kv in charmConfigsByPool)
					{
						matchedCharm = kv.Value;
						List<ThemeWheelDrawConfig> drawConfigs = wheelCategory.GetBigRewards(kv.Key);
						if (matchedCharm != null && drawConfigs.Count > 0)
						{
							selectedReward = drawConfigs[0];
							break;
						}
					}
				}
			}

			if (selectedReward == null || matchedCharm == null)
			{
				Log.Error($"轮盘主题活动({drawTheme.Name}/{themeId})未找到可测试大奖");
				return;
			}

			// The group must have rows for order 0, or the test stops before drawing.
			List<ThemeWheelDrawConfig> rewardPool = wheelCategory.GetPool(selectedReward.Group, 0);
			if (rewardPool.Count <= 0)
			{
				Log.Error($"{nameof(ThemeWheelDrawConfig)}不存在关联主题活动({drawTheme.Name}/{themeId})的分组配置");
				return;
			}

			// Cond is the pity length and Cond2 the cap on big rewards when bigLimited is set; a
			// cap of 0 means no cap.
			int guardTimes = matchedCharm.Cond;
			int bigRewardLimit = matchedCharm.Cond2;
			int luck = 0;
			int bigRewardTimes = 0;
			int guaranteeTimes = 0;
			bool lastBigRewardLucky = false;
			Dictionary<int, int> rewardCounts = new Dictionary<int, int>();
			Dictionary<int, int> guaranteeCounts = new Dictionary<int, int>();
			Dictionary<int, int> drawsByPool = new Dictionary<int, int>();
			Dictionary<int, int> poolRandomDraws = new Dictionary<int, int>();
			Log.Warning($"**开始轮盘主题活动({drawTheme.Name}/{themeId})抽奖测试：总次数({times})，大奖({selectedReward.Id}/{selectedReward.ClassId})，保底次数({guardTimes})");

			for (int i = 0; i < times; i++)
			{
				// Once the cap is reached, DrawThemeWheel neither forces nor rolls the selected
				// big reward for the rest of the run.
				bool limited = bigLimited && bigRewardLimit > 0 && bigRewardTimes >= bigRewardLimit;
				// 上次大奖不是随机抽中时，最后20抽提高大奖权重
				bool boostBigReward = !lastBigRewardLucky;
				// luck carries the position in the current cycle from draw to draw; drawPool and
				// wasRandomDraw feed the per-pool statistics.
				ThemeWheelDrawConfig drawResult = DrawThemeWheel(wheelCategory, selectedReward, guardTimes, ref luck, limited, out bool wasGuarantee, RandomX.I, out int drawPool, out bool wasRandomDraw, boostBigReward);
				if (drawResult == null)
				{
					Log.Error($"轮盘主题活动({drawTheme.Name}/{themeId})第{i + 1}抽失败");
					return;
				}

				// Draws are counted per pool so each row's rate is measured only against draws
				// made while its pool was active.
				drawsByPool.AddValue(drawPool, 1);
				if (wasRandomDraw)
				{
					poolRandomDraws.AddValue(drawPool, 1);
				}

				rewardCounts.AddValue(drawResult.Id, 1);
				// Only a big reward at the selected Index counts; lastBigRewardLucky records
				// whether it came from a roll, which turns the late boost off for the next cycle.
				if (drawResult.IsBigReward && drawResult.Index == selectedReward.Index)
				{
					bigRewardTimes++;
					lastBigRewardLucky = !wasGuarantee;
				}

				if (wasGuarantee)
				{
					guaranteeTimes++;
					guaranteeCounts.AddValue(drawResult.Id, 1);
				}
			}
			
			// Rows of the selected group are listed by pool and then index so the report reads
			// stage by stage.
			List<ThemeWheelDrawConfig> rewards = wheelCategory.Values
				.Where(config => config.Group == selectedReward.Group)
				.ToList();
			rewards.Sort((a, b) =>
			{
				int byPool = a.Pool.CompareTo(b.Pool);
				if (byPool == 0)
				{
					return a.Index.CompareTo(b.Index);
				}
				return byPool;
			});

			// Rows with Index 1 across all pools are summed into one line, with each row's
			// configured prop weighted by how many draws its pool saw.
			List<ThemeWheelDrawConfig> finalRounds = rewards
				.Where(config => config.Index == 1)
				.ToList();
			if (finalRounds.Count > 0)
			{
				int summaryTimes = 0;
				int summaryGuardTimes = 0;
				int summaryPoolDraws = 0;
				int summaryRandomDraws = 0;
				float summaryPropRate = 0;
				float summaryRandomPropRate = 0;
				foreach (ThemeWheelDrawConfig config in finalRounds)
				{
					int configPoolDraws = drawsByPool.GetValue<int, int>(config.Pool);
					int configRandomDraws = poolRandomDraws.GetValue<int, int>(config.Pool);
					summaryTimes += rewardCounts.GetValue<int, int>(config.Id);
					summaryGuardTimes += guaranteeCounts.GetValue<int, int>(config.Id);
					summaryPoolDraws += configPoolDraws;
					summaryRandomDraws += configRandomDraws;
					// Summed prop times draws, divided later by total draws, gives a weighted
					// average: props 0.01 over 100 draws and 0.02 over 50 give (1 + 1) / 150,
					// about 1.33%.
					summaryPropRate += config.Prop * configPoolDraws;
					summaryRandomPropRate += config.Prop * configRandomDraws;
				}
				// Random hits exclude guaranteed ones, so the random rate is measured only over
				// random draws.
				int summaryRandomTimes = summaryTimes - summaryGuardTimes;
				float summaryRate = summaryPoolDraws > 0 ? 100f * summaryTimes / summaryPoolDraws : 0f;        // 大奖+碎片/总抽
				float summaryRandomRate = summaryRandomDraws > 0 ? 100f * summaryRandomTimes / summaryRandomDraws : 0f;   // 随机大奖/随机抽
				float summaryPoolPropRate = summaryPoolDraws > 0 ? 100f * summaryPropRate / summaryPoolDraws : 0f;
				float summaryRandomPoolPropRate = summaryRandomDraws > 0 ? 100f * summaryRandomPropRate / summaryRandomDraws : 0f;
				string rewardNames = string.Join(
					"/",
					finalRounds
						.Select(config => $"{config.ClassId}x{config.Amount}")
						.Distinct());

				Log.Warning(
					$"**Index[1]综合统计：物品[{rewardNames}] 抽中 {summaryTimes} 次，随机抽中 {summaryRandomTimes} 次，" +
					$"保底 {summaryGuardTimes} 次，Pool抽数:{summaryPoolDraws}，随机抽数:{summaryRandomDraws}，" +
					$"配置综合概率：{summaryPoolPropRate}%，随机配置综合概率：{summaryRandomPoolPropRate}%，" +
					$"综合统计概率：{summaryRate}%，随机统计概率：{summaryRandomRate}%");
			}

			foreach (ThemeWheelDrawConfig config in rewards)
			{
				int drawTimes = rewardCounts.GetValue<int, int>(config.Id);
				int guardAmount = guaranteeCounts.GetValue<int, int>(config.Id);
				int configPoolDraws = drawsByPool.GetValue<int, int>(config.Pool);
				int configRandomDraws = poolRandomDraws.GetValue<int, int>(config.Pool);
				// A pool that saw no draws reports 0% rather than dividing by zero.
				float drawRate = configPoolDraws > 0 ? 100f * drawTimes / configPoolDraws : 0f;
				float randomDrawRate = configRandomDraws > 0 ? 100f * (drawTimes - guardAmount) / configRandomDraws : 0f;
				string guardText = config.IsBigReward ? $"，保底{guardAmount}次" : string.Empty;

				Log.Warning(
					$"Pool[{config.Pool}] Index[{config.Index}] 物品[{config.ClassId}]x{config.Amount} 抽中 {drawTimes} 次，" +
					$"Pool抽数:{configPoolDraws}，随机抽数:{configRandomDraws}，配置概率：{config.Prop * 100f}%，阶段统计概率：{drawRate}%，随机统计概率：{randomDrawRate}%{guardText}");
			}

			// The guarantee share is over all draws, not over big rewards.
			Log.Warning($"**轮盘保底统计：大奖共{bigRewardTimes}次，其中保底{guaranteeTimes}次({100f * guaranteeTimes / times}%)");
		}

		/// <summary>
		/// 心愿主题活动调试方法，用于统计批量抽奖概率
		/// </summary>
		/// <param name="times">抽卡次数总和</param>
		/// <param name="themeId">活动ID，默认181</param>
		public void Debug_DrawThemeShape(int times, int themeId = 0)
		{
			// A theme id of 0 resolves to the first config whose ThemeId is 181.
			if (themeId == 0)
			{
				// 示例配置ID，根据实际配置表调整
				foreach (ThemesConfig config in ThemesConfigCategory.Instance.Values)
				{
					if (config.ThemeId == 181)
					{
						themeId = config.Id;
						break;
					}
				}
			}

			ThemesConfig themesConfig = ThemesConfigCategory.Instance.Get(themeId);
			if (themesConfig == null)
			{
				Log.Error($"未配置主题活动{themeId}");
				return;
			}

			// Only the first hero config of the theme is simulated, and its hero is the wish item.
			WishDrawHeroConfig wishDrawHeroConfig = WishDrawHeroConfigCategory.Instance.GetFirst(themeId);
			if (wishDrawHeroConfig == null)
			{
				Log.Error($"{nameof(WishDrawHeroConfig)}不存在关联主题活动({themesConfig.Name}/{themeId})的分组配置");
				return;
			}

			List<WishDrawPropConfig> wishDrawPropConfigs = WishDrawPropConfigCategory.Instance.GetPool(themeId, wishDrawHeroConfig.Hero, 0);
			if (wishDrawPropConfigs == null)
			{
				Log.Error($"{nameof(WishDrawPropConfig)}不存在关联主题活动({themesConfig.Name}/{themeId})的分组配置");
				return;
			}

			// 获取保底物品配置
			List<WishDrawPropConfig> tenGuards = new List<WishDrawPropConfig>();
			Dictionary<int, int> drawTimes = new Dictionary<int, int>();
			// drawTimes tracks hero and threshold rows by list position; ten-guard rows are
			// collected for the forced pick on every tenth draw.
			for (int i = 0, count = wishDrawPropConfigs.Count; i < count; i++)
			{
				WishDrawPropConfig prop = wishDrawPropConfigs[i];
				if (prop.Threshold > 0 || prop.Index == 0)
				{
					drawTimes.Add(i, 0);
				}

				if (prop.IsTenGuard)
				{
					tenGuards.Add(prop);
				}
			}

			// heroTimes, totalTimes and tenGuardProp are the state DrawThemeShape reads and
			// updates by ref each draw.
			int heroTimes = 0;
			int totalTimes = 0;
			int tenGuardProp = 0;
			int guardTimes = wishDrawHeroConfig.GuradTimes;
			bool lastWasGuarantee = false;
			Log.Warning($"**开始主题活动({themesConfig.Name}/{themeId})抽奖：总次数({times})，心愿物品({wishDrawHeroConfig.Hero})，保底次数({guardTimes})");
			int bigPrizeCount = 0; // 大奖次数
			Dictionary<int, int> tenGuardHitCounts = new Dictionary<int, int>();// 大奖统计字典    key位置  value次数
			Dictionary<int, int> normalCountDic = new Dictionary<int, int>();// 正常统计字典    key位置  value次数
			int longestGuardStreak = 0; // 最长连续保底次数
			int guardStreak = 0;// 连续保底的临时统计
			int guardAfterGuardCount = 0;// 连续保底(上次保底→本次保底)的总次数
			bool lastIsGuarantee = false;// 上次是否保底
			for (int i = 0; i < times; i++)
			{
				// diamondGuard stays false here, so the forced row for that flag is never used in
				// this test.
				WishDrawPropConfig prop = DrawThemeShape(themeId, wishDrawHeroConfig.Hero, guardTimes, drawTimes, tenGuards,
					ref heroTimes, ref totalTimes, ref tenGuardProp, out bool isGuarantee, RandomX.I, false, ref lastWasGuarantee);
				normalCountDic.AddValue(prop.Index, 1);

				if (isGuarantee)
				{
					bigPrizeCount++;
				}

				// A ten-guard row counts as a ten-guard hit whenever it lands on a tenth draw,
				// whether forced or rolled there.
				if (prop.IsTenGuard && totalTimes % 10 == 0)
				{
					tenGuardHitCounts.AddValue(prop.Index, 1);
				}

				// 计算连续保底
				if (prop.Index == 0)
				{
					// Streaks count guaranteed heroes that follow a guaranteed hero; a random hero
					// ends the streak, and a guaranteed one after a random one starts a new streak
					// at 1.
					if (lastIsGuarantee && isGuarantee)
					{ // 只记录 保底到保底
						guardStreak++;
						guardAfterGuardCount++;
					}
					else
					{
						if (guardStreak > longestGuardStreak)
						{
							longestGuardStreak = guardStreak;
						}

						guardStreak = isGuarantee ? 1 : 0;
					}

					lastIsGuarantee = isGuarantee;
				}

				if (prop.IsBroadcast)
				{
					if (prop.Index == 0)
					{
						if (isGuarantee)
						{
							Log.Warning($"**[第{i + 1}/{times}抽]保底触发：获得心愿物品[{wishDrawHeroConfig.Hero}]x1");
						}
						else
						{
							Log.Warning($"**[第{i + 1}/{times}抽]幸运触发：获得心愿物品[{wishDrawHeroConfig.Hero}]x1");
						}
					}
					else
					{
						Log.Warning($"**[第{i + 1}/{times}抽]：获得[{prop.ItemId}]x{prop.Num}");
					}
				}
			}

			// The last streak is closed after the loop, since no later hero draw closes it.
			if (guardStreak > longestGuardStreak)
			{
				longestGuardStreak=guardStreak;
			}

			int heroTotal = normalCountDic.GetValue<int, int>(0);
			for (int i = 0; i < wishDrawPropConfigs.Count; i++)
			{
				WishDrawPropConfig p = wishDrawPropConfigs[i];
				int currTimes = normalCountDic.GetValue<int, int>(p.Index);
				if (p.Index == 0)
				{
					Log.Warning($"心愿物品[{wishDrawHeroConfig.Hero}]x{p.Num}抽中 {currTimes} 次(保底{bigPrizeCount}次)，权重为：{p.Prop * 100f}%，统计概率为：{100f * currTimes / times}%，扣除保底统计概率为：{100f * (currTimes - bigPrizeCount) / times}%");
				}
				else if (p.IsTenGuard)
				{
					int tipCount = tenGuardHitCounts.GetValue<int, int>(p.Index);
					Log.Warning($"第{i}个整十保底物品[{p.ItemId}]x{p.Num}抽中 {currTimes} 次(保底{tipCount}次)，权重为：{p.Prop * 100f}%，统计概率为：{100f * currTimes / times}%，扣除保底统计概率为：{100f * (currTimes - tipCount) / times}%");
				}
				else
				{
					Log.Warning($"第{i}个普通奖池物品[{p.ItemId}]x{p.Num}抽中 {currTimes} 次，权重为：{p.Prop * 100f}%，统计概率为：{100f * currTimes / times}%");
				}
			}

			// n heroes give n - 1 hero-to-hero transitions, so the guarantee-after-guarantee rate
			// is over those transitions.
			float guardAfterGuardPercent = heroTotal > 1 ? (100f * guardAfterGuardCount / (heroTotal - 1)) : 0;
			Log.Warning($"**连续保底统计：心愿物品共{heroTotal}次，其中保底{bigPrizeCount}次({100f * bigPrizeCount / heroTotal}%)" +
				$"，连续保底(上次保底→本次保底)共{guardAfterGuardCount}次，概率{guardAfterGuardPercent}%，最长连续保底{longestGuardStreak}次");
		}
		#endregion

		#region 主题活动调试接口(心愿)

		/// <summary>
		/// 轮盘 - 单次抽奖（自动处理保底 + 概率）
		/// </summary>
		public static ThemeWheelDrawConfig DrawThemeWheel(
			ThemeWheelDrawConfigCategory category,// 奖池配置表(静态配置表数据集合)
			ThemeWheelDrawConfig selectedReward,// 当前大奖(用户这一局可抽到的大奖，从外部选)
			int guardTimes, // 保底抽数(抽到 guardTimes 次必出大奖)
			ref int luck,// 当前幸运值(>0最后一次中大奖间隔值,=0表示刚抽到大奖)
			bool bigRewardLimited,// 大奖是否受限(true仅允许从保底抽中大奖)
			out bool guarantee, // 是否触发保底(触发保底会直接抽中selectedReward)
			RandomX random,// 随机数生成器
			bool boostBigRewardInLastTwenty = false)
		{
			// Same draw without the pool and random-draw outputs, for callers that need only the
			// result.
			return DrawThemeWheel(
				category,
				selectedReward,
				guardTimes,
				ref luck,
				bigRewardLimited,
				out guarantee,
				random,
				out _,
				out _,
				boostBigRewardInLastTwenty);
		}

		/// <summary>
		/// Returns the configured pool and marks automatic random draws.
		/// Guarantees select the configured final-round reward of the same group.
		/// </summary>
		public static ThemeWheelDrawConfig DrawThemeWheel(
			ThemeWheelDrawConfigCategory category,
			ThemeWheelDrawConfig selectedReward,
			int guardTimes,
			ref int luck,
			bool bigRewardLimited,
			out bool guarantee,
			RandomX random,
			out int drawPool,
			out bool randomDraw,
			bool boostBigRewardInLastTwenty = false)
		{
			// Outputs are set first so they hold defaults on every early null return.
			guarantee = false;
			drawPool = 0;
			randomDraw = false;
			if (category == null || selectedReward == null || random == null)
			{
				return null;
			}

			// orderIndex is the 1-based position in the current cycle, and the rows for that
			// position form the pool drawn from.
			int orderIndex = luck + 1;
			List<ThemeWheelDrawConfig> rewardPool = category.GetPool(
				selectedReward.Group,
				orderIndex);
			if (rewardPool.Count <= 0)
			{
				return null;
			}
			// The first row's Pool is reported as this draw's stage.
			drawPool = rewardPool[0].Pool;

			ThemeWheelDrawConfig selected;
			// When the position reaches the pity length and big rewards aren't capped, the
			// selected reward's row in this position's pool is returned, falling back to the
			// selected reward itself.
			if (guardTimes > 0 && orderIndex >= guardTimes && !bigRewardLimited)
			{
				guarantee = true;
				selected = category.GetPoolReward(
					selectedReward.Group,
					selectedReward.Index,
					orderIndex) ?? selectedReward;
			}
			else
			{
				randomDraw = true;
				// The boost covers the last 20 positions of a cycle: pity 100 gives positions 80
				// and up, with the selected big reward weighted at least 35.
				bool boostBigRewardWeight = boostBigRewardInLastTwenty
					&& !bigRewardLimited
					&& guardTimes > 0
					&& orderIndex >= guardTimes - 20;
				selected = random.Select(rewardPool, config =>
				{
					if (config.IsBigReward && config.Index == selectedReward.Index)
					{
						if (boostBigRewardWeight)
						{
							return Math.Max(config.Weight, 35);
						}
						// While capped, the selected big reward gets weight 0, and since
						// guarantees are blocked too it cannot come up at all.
						if (bigRewardLimited)
						{
							return 0;
						}
					}

					return config.Weight;
				});
				if (selected == null)
				{
					return null;
				}
			}

			// luck restarts at 0 after the selected big reward; otherwise it is capped at the pity
			// length. With pity 100, luck 99 leads to position 100 and a guarantee; while capped
			// it stays at 100.
			luck = selected.IsBigReward && selected.Index == selectedReward.Index
				? 0
				: (guardTimes > 0 ? Math.Min(orderIndex, guardTimes) : orderIndex);
			return selected;
		}

		/// <summary>
		/// 心愿 - 单次抽奖（自动处理保底 + 概率）
		/// </summary>
		public static WishDrawPropConfig DrawThemeShape(
			int themeId, //主题活动（奖池分类标识）
			int wish,    // 心愿物品
			int guardTimes, // 保底抽数(抽到 guardTimes 次必出英雄)
			Dictionary<int, int> drawTimes, // 各奖品统计字典 <奖品索引, 已抽次数>
			List<WishDrawPropConfig> tenGuards, // 整十保底奖品列表
			ref int heroTimes, // 距上次抽到英雄的累计次数
			ref int totalTimes, // 总抽卡次数
			ref int tenGuardProp, // 整十保底奖品概率开关
			out bool guarantee, // 是否触发保底
			RandomX random, // 随机数生成器
			bool diamondGuard, // 下一抽必出钻石(免费次数最后一次 且保底刚结束 符合保底条件强制变钻石)
			ref bool lastWasGuarantee // 上一次是否为英雄保底(true:上一次触发了保底  防止连续出现多次)
		)
		{
			guarantee = false;
			WishDrawPropConfig config = null;
			// 缓存上一次是否触发保底
			bool lastGuarantee = lastWasGuarantee;
			{
				// Both counters go up before the pool is read, so the pool and the pity check see
				// this draw's count.
				heroTimes++; // 累计抽卡次数
				totalTimes++; // 累计次数
				List<WishDrawPropConfig> cfg = WishDrawPropConfigCategory.Instance.GetPool(themeId, wish, heroTimes);// 获取当前主题和心愿的概率池
				// Reaching the pity length forces the first pool row, taken as the wish item,
				// ahead of the ten guard and the roll.
				if (heroTimes >= guardTimes) // 英雄保底抽到
				{
					guarantee = true;
					config = cfg[0]; // 直接选中英雄
				}
				else if (totalTimes % 10 == 0 && tenGuardProp == 0 && tenGuards.Count > 0)
				{
					// 整十保底
					config = random.SelectItem(tenGuards);
				}
				else
				{
					// When set, the flag forces the row with the hard-coded item id and amount; if
					// no row matches, the normal roll runs.
					if (diamondGuard)
					{
						for (int i = 0; i < cfg.Count; i++)
						{
							var it = cfg[i];
							if (it.ItemId == 1002 && it.Num == 20000)
							{
								config = it;
								break;
							}
						}
					}

					if (config == null)
					{
						// Lambdas cannot use ref parameters, so both counters are copied to locals
						// for the weight callback.
						int totalTimesNow = totalTimes;
						int heroTimesNow = heroTimes;
						config = random.Select(cfg, (p, j) =>
						{
							if (p.Index == 0)
							{
								
								// While the hero row's counter is below HeroThreshold and total
								// draws are past it, the hero weight is 0: threshold 10 with 25
								// total draws and a hero 3 draws ago blocks it.
								if (p.HeroThreshold > 0 && drawTimes[j] < p.HeroThreshold && totalTimesNow>p.HeroThreshold )
								{
									return 0;
								}

								int weight = p.Weight;
								// After a guaranteed hero, once heroTimes passes pity minus 30 the
								// hero weight becomes 420 when its Prop is positive: pity 120
								// gives this from draw 91.
								if (lastGuarantee && heroTimesNow>(guardTimes-30)&& p.Prop>0f)
								{
									weight = 420;
								}
								return weight;
							}
							else// 非心愿物品概率逻辑
							{
								if (p.Threshold > 0 && drawTimes[j] < p.Threshold) // 是一段保底奖品且未达阈值
								{
									// Threshold rows ramp up linearly: threshold 10 and weight 500
									// give 200 four draws after the last hit.
									return (drawTimes[j] * p.Weight / p.Threshold); // (抽卡统计次数 * 权重值) / 该类型保底阈值
								}
								
								return p.Weight;
							}
						});
					}
				}
			}

			// 更新统计次数
			foreach (var k in drawTimes.Keys.ToArray())
			{
				// Every tracked counter goes up, then the drawn row's counter resets, so each
				// counter means draws since that row last came up.
				drawTimes[k] = drawTimes[k] + 1; // 所有未被选中的奖品统计 +1
			}

			if (drawTimes.ContainsKey(config.Index))
			{
				drawTimes[config.Index] = 0; // 重置当前选中奖品的统计
			}

			if (config.Index == 0)
			{
				heroTimes = 0;
			}

			// Drawing a ten-guard row marks the current block of ten, which stops the forced pick
			// on its tenth draw.
			if (config.IsTenGuard)
			{
				tenGuardProp = config.Index; // 激活整十保底标记
			}

			// Each tenth draw clears the mark, so the next block of ten starts without it.
			if (totalTimes % 10 == 0)
			{
				tenGuardProp = 0; // 每10次重置标记
			}

			// 记录上一次是否保底
			if (config.Index == 0)
			{
				// Only hero draws update the flag, so the last hero's kind carries over any number
				// of item draws.
				lastWasGuarantee = guarantee;
			}

			return config;
		}

		public static int GetDynamicProp(int totalWeight, int weight, int total, int prizeNum, int turnDraw)
		{
			// Both weights are scaled by 10, which leaves their ratio the same but keeps more
			// precision in the integer weights below. A zero weight throws DivideByZeroException
			// at the next division.
			totalWeight = totalWeight * 10;
			weight = weight * 10;
			// expectedDraws is the expected number of draws per grand prize: a total weight of 1000 with a
			// weight of 10 gives 100, so the hard cap is 150 and the low mark 50.
			int expectedDraws = totalWeight / weight;
			float maxdraw = expectedDraws * 1.5f;
			float mindraw = expectedDraws * 0.5f;
			int prop;
			// Reaching 1.5 times the expected gap returns -1, which the caller treats as a forced
			// grand prize. Total weight 1000 with weight 10 forces it on the 150th draw since the
			// last prize.
			if (turnDraw >= maxdraw)
			{
				prop = -1;
			}
			else if (prizeNum == 0)
			{
				prop = weight;
			}
			else if (turnDraw <= mindraw)
			{
				// The ratio of the average draws per prize so far to the expected gap scales the
				// weight. With expected 100, 1000 draws and 8 prizes the ratio is 1.25: a gap of
				// 50 or less gives 100 * 1.25 * 0.3 = 37.
				prop = (int)(weight * (total * 1f / prizeNum) / expectedDraws * 0.3f);
			}
			else if (turnDraw > expectedDraws)
			{
				// Past the expected gap the weight is scaled four times as much: with ratio 1.25
				// the grand prize gets 500; between the low mark and the expected gap it gets 125.
				prop = (int)(weight * ((total * 1f / prizeNum) / expectedDraws) * 4f);
			}
			else
			{
				prop = (int)(weight * ((total * 1f / prizeNum) / expectedDraws));
			}

			return prop;
		}

		public static int GetDynamicCastleTrainCampDrawIndex(List<CastleTrainCampDrawConfig> configs, List<int> weights, int totalWeight,
			int total, int prizeNum, int turnDraw)
		{
			// The caller's list is cleared and refilled, so its order matches configs and the
			// returned index maps straight back.
			weights.Clear();
			for (int i = 0; i < configs.Count; i++)
			{
				var config = configs[i];
				if (config.IsGrandPrize)
				{
					int prop = GetDynamicProp(totalWeight, config.Weight, total, prizeNum, turnDraw);
					// A forced grand prize returns its index at once, skipping the weighted pick.
					if (prop == -1)
					{
						return i;
					}

					weights.Add(prop);
				}
				else
				{
					// Other rows are scaled by 10 as well, matching the scale GetDynamicProp
					// applies to the grand prize.
					weights.Add(config.Weight * 10);
				}
			}

			return RandomX.I.Select(weights);
		}

		/// <summary>
		/// 主题活动概率测试接口
		/// </summary>
		/// <param name="times"></param>
		public void TestDraw(int times)
		{
			// Simulates one pity track of 120 draws: normal keeps the gap at the last hit and
			// counts up through each miss, and it decides the early weight cut.
			int normal = 0;
			{
				int normalTimes = normal;
				RandomX random = RandomX.I;
				int total = times;
				int hitCount = 0;
				for (int j = 1; j <= total; j++)
				{
					normalTimes++;
					bool isGuarantee = false;
					if (normalTimes >= 120)
					{
						isGuarantee = true;
					}

					// lucky is 1 while normal is 1 to 49, cutting early weights; 0 before any hit
					// or from 50 on.
					int lucky = normal == 0 || normal >= 50 ? 0 :1;
					
					// 此概率应该根据扭蛋次数进行调整
					int hitWeight = 0;
					// Hit weights by position: up to 30 gives 28 when lucky or 110 otherwise, 31
					// to 79 gives 55 or 110, 80 to 100 gives 110 and above 100 gives 330.
					if (normalTimes <= 30)// 如果少于30次
					{
						hitWeight = 110 - 82 * lucky;     
					}
					else if (normalTimes > 30 && normalTimes < 80)// 30-80次
					{
						hitWeight = 110 - 55 * lucky;
					}
					else if (normalTimes > 100)
					{
						hitWeight =  330;
					}
					else// 80-100次
					{
						hitWeight = 110;
					}
					
					if (hitWeight < 0)
					{
						hitWeight = 0;
					}

					// 随机数代替
					int roll = random.Next(10000 + hitWeight - 110);
					if (!isGuarantee)
					{
						isGuarantee = roll < hitWeight;
					}

					if (isGuarantee)
					{
						hitCount++;
						// A hit stores its gap in normal and restarts the count; the 120th draw
						// since the last hit always hits.
						normal = normalTimes;
						normalTimes = 0;
					}
					else
					{
						normal++;
					}
				}
				Log.Warning($"测试抽卡统计：总次数:{times} 命中:{hitCount} 次，命中率:{hitCount * 100f / times}% 当前保底进度:{normalTimes}");
			}
		}
		#endregion
	}
}
