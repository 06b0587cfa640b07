/*
 * Maintenance commands that each act on one role's saved data and report every step through the
 * execution context's Print. Several of them change role state directly and then call a refresh or
 * queue an extra message, so the refresh has to come after the change it reflects. Rewards that
 * are not granted directly are collected as a flat list of id/count pairs, exported to bonus infos
 * and mailed to the role's guid. The account helpers start many registrations at once on a
 * MultiTask and await them all. The sealed nested classes carry request, cursor and record data
 * set once in their constructors, plus a mutable page that collects results.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public partial class ReplCommandProvider : AReplCommandProvider
    {
        /// <summary>
        /// Strips a throne back to pieces. It unequips units, clears inject links both ways,
        /// refunds star chips and rebirth costs, resets the fetter and removes the throne. Then it
        /// either mails the pieces (to &lt;= 0) or converts every fromPieceId the player holds into
        /// target pieces or item `to`. An unactivated throne adds no pieces.
        /// </summary>
        internal static void ConvertThrone(AReplCommandProvider.ExecutionContext context, Role role, int from, int to)
        {
            context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] 开始转换契物：{from} -> {to}");

            // Flat list of alternating item id and count, read in pairs by BonusInfo.Export.
            // Rebirth refunds are appended first, then the conversion result, and the whole list
            // is mailed at the end.
            List<int> decompose = new List<int>();
            // Counts from-pieces to give back: the chips for every star level plus the compose
            // count for the throne's quality.
            int refundPieces = 0;
            Player player = role.Player;
            int fromPieceId = ItemHelper.GetPieceId(from);
            ThroneConfig fConfig = ThroneConfigCategory.Instance.Get(from);

            // An unknown id returns before anything is changed, granted or mailed.
            if (fConfig == null)
            {
                context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] 输入契物ID错误，不存在指定的契物：{from}");
                return;
            }
            ThroneEns fromThrone = player.Thrones.Get(from);
            // An unactivated throne only prints and carries on, so refundPieces stays 0 and
            // decompose stays empty for the branches below.
            if (fromThrone == null)
            {
                context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] 玩家契物未激活：{from}");
            }
            else
            {
                List<long> ensUnits = fromThrone.Units;
                // Units are taken off only when the list is non-empty and the slot-0 unlock check
                // passes.
                if (ensUnits != null && ensUnits.Count > 0 && SingleComponent<ThroneHelper>.Instance.CheckThroneSlotUnlock(player, from, 0))
                {
                    for (int i = 0; i < ensUnits.Count; i++)
                    {
                        long iid = ensUnits[i];
                        if (iid > 0)
                        {
                            UnitEns unit = player.GetUnit(iid);
                            if (unit != null)
                            {
                                // The position is read before TakeOffThrone so that the log
                                // records the slot the unit held.
                                int pos = fromThrone.GetUnitPos(iid);
                                player.TakeOffThrone(from, iid, false);
                                // The unit recomputes its throne-derived data after losing the
                                // throne.
                                unit.RefreshThrone();
                                DA.LogThroneOff(fromThrone, iid, pos);
                                context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] * 脱下契物：{SingleComponent<UnitHelper>.Instance.GetUnitTopName(unit.UnitId)}");
                            }
                        }
                    }
                }

                // Forward link: the throne this one injects into loses its Injected flag. This
                // throne's Inject is cleared even when that target is not found.
                if (fromThrone.Inject > 0)
                {
                    int injectId = fromThrone.Inject;
                    ThroneEns injectTarget = player.Thrones.Get(injectId);
                    if (injectTarget != null)
                    {
                        injectTarget.Injected = false;
                    }
                    fromThrone.Inject = 0;
                    context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] * 卸下注能：{injectId}");
                }
                if (fromThrone.Injected)
                {
                    // Reverse link: the throne injecting into this one is looked up. Injected is
                    // cleared only when that injector exists, and the injector then refreshes its
                    // attributes because it no longer has an inject.
                    ThroneEns injector = player.Thrones.GetInjectThrone(from);
                    if (injector != null)
                    {
                        injector.Inject = 0;
                        fromThrone.Injected = false;
                        injector.RefreshThroneAttr();

                        context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] * 卸下被注能：{injector.ClassId}");
                    }
                }
                // Star is captured before it is reset to 0 so that the rebirth log below still
                // gets the old value.
                int oldStar = fromThrone.Star;
                if (fromThrone.Star > 0)
                {
                    int star = fromThrone.Star;
                    int starChips = 0;
                    int quality = fromThrone.Config().Quality;
                    // Sums the chip cost of each star from 1 to star. At 3 stars the costs for
                    // stars 1, 2 and 3 are added.
                    for (int i = 1; i <= star; i++)
                    {
                        starChips += ThroneStarConfigCategory.Instance.GetStarChipNum(quality, i);
                    }
                    refundPieces += starChips;
                    fromThrone.Star = 0;
                    context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] * 重置星级：{star}星");
                }
                if (fromThrone.Level > 1)
                {
                    int level = fromThrone.Level;
                    long totalGold = 0;
                    long totalStone = 0;
                    int quality = fromThrone.Config().Quality;
                    // Sums the cost of each level-up paid, levels 1 to Level-1. At Level 4 the
                    // configs for 1, 2 and 3 are added. The totals are then scaled by
                    // ThroneRebirthPec and turned into int through Fix64's int_value.
                    for (int i = 1; i < fromThrone.Level; i++)
                    {
                        ThroneLevelConfig config = ThroneLevelConfigCategory.Instance.GetConfig(quality, i);
                        totalGold += config.CostGold;
                        totalStone += config.CostStone;
                    }
                    int money = ((Fix64)(totalGold * CommonConfig.ThroneRebirthPec)).int_value;
                    int fateStone = ((Fix64)(totalStone * CommonConfig.ThroneRebirthPec)).int_value;
                    // Two pairs are added: money after id 1001 and fateStone after id 1085.
                    decompose.Add(1001);
                    decompose.Add(money);
                    decompose.Add(1085);
                    decompose.Add(fateStone);

                    fromThrone.Level = 1;
                    DA.LogThroneRebirth(fromThrone, level, oldStar);
                    context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] * 重生：{level}级  金币|{money}  契约之石|{fateStone}");
                }

                // The first fetter whose group contains from is used. If none matches, fetterId stays 0.
                int fetterId = 0;
                foreach (IConfig entity in ThroneFetterConfigCategory.Instance.GetAll())
                {
                    ThroneFetterConfig fetter = entity as ThroneFetterConfig;
                    if (fetter.Group.Contains(from))
                    {
                        fetterId = fetter.Id;
                        break;
                    }
                }
                // The level is read for the matched fetter id, which is 0 when no fetter group
                // contains from.
                int fetterLv = player.Profile.GetThroneFetterLevel(fetterId);
                if (fetterLv > 0)
                {
                    // The level is set to 0 before RefreshThroneFetter so that the refresh sees
                    // the reset level.
                    player.Profile.SetThroneFetterLevel(fetterId, 0);
                    player.Role.CultivateData.RefreshThroneFetter();
                    player.AddExtraMessage((int)ExtraMessageType.Cultivate, 39L);
                    context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] * 重置羁绊：{fetterLv}级");
                }

                ThroneConfig fromConfig = ThroneConfigCategory.Instance.Get(from);
                // The compose count for the quality is added to the star chips. It is what the
                // throne itself gives back as pieces.
                int pieceCount = ThroneStarConfigCategory.Instance.GetComposeNum(fromConfig.Quality);
                refundPieces += pieceCount;

                // The throne is removed by its Index. Its attributes are refreshed afterwards on
                // the removed object.
                player.Thrones.Remove(fromThrone.Index);
                context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] * 还原碎片：{pieceCount}");

                fromThrone.RefreshThroneAttr();
            }

            // to <= 0 mails the from pieces instead of converting them. An unactivated throne
            // mails fromPieceId with a count of zero.
            if (to <= 0)
            {
                decompose.Add(fromPieceId);
                decompose.Add(refundPieces);
                // In this branch nothing is granted directly. The rebirth pairs and the from-piece
                // pair all go out in one mail.
                MailComponentSystem.Post(Mail.Personal.Create("异常问题补偿", "您的补偿奖励已发放，敬请查收。", null)
                            .SetAttach(BonusInfo.Export(decompose.ToArray()), "管理员", false).SetImportant(), role.Guid);
                context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] 转换契物碎片完成");
                return;
            }

            // In the conversion path the refund is first granted as from-pieces, then every
            // from-piece the player holds is read back. If the player already held 20 and 30 are
            // refunded, total is 50 and all 50 are converted.
            player.GiveBonus(fromPieceId, refundPieces, "GM");
            int total = (int)player.GetItemNum(fromPieceId);
            // With no pieces held the command returns without mailing, so any rebirth pairs
            // already in decompose are not sent.
            if (total <= 0)
            {
                context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] 不存在契物碎片：{fromPieceId}  数量|{total}");
                return;
            }

            context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] 扣除契物碎片：{fromPieceId}  数量：{total}");
            // The full total is taken from the bag before the replacement is mailed.
            player.CostItem(fromPieceId, total, "GM", true);
            ThroneConfig toConfig = ThroneConfigCategory.Instance.Get(to);
            // When `to` is a throne id, its piece id is used. Otherwise `to` is mailed as a plain
            // item id. Either way the count is 1:1 with total.
            if (toConfig != null)
            {
                int toPieceId = ItemHelper.GetPieceId(to);
                context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] 添加契物碎片：{toPieceId}  数量：{total}");
                decompose.Add(toPieceId);
                decompose.Add(total);
            }
            else
            {
                context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] 转换道具：{to}  数量：{total}");
                decompose.Add(to);
                decompose.Add(total);
            }

            // The mail carries the rebirth pairs from above together with the converted pair.
            BonusInfo[] bonus = BonusInfo.Export(decompose.ToArray());
            MailComponentSystem.Post(Mail.Personal.Create("异常问题补偿", "您的补偿奖励已发放，敬请查收。", null)
            .SetAttach(bonus, "管理员", false).SetImportant(), role.Guid);
            context.Print($"[{role.DistId}-{role.Guid}-{role.Name}] 转换契物碎片完成");
        }

        /// <summary>
        /// Binds 1000 accounts to the role at once, each named as the role guid followed by a
        /// suffix from RandomX.I.Select(100000, 999999). All registrations are awaited before the
        /// MultiTask is disposed.
        /// </summary>
        internal static async ETTask CloneRoleAccounts(AReplCommandProvider.ExecutionContext context, Role role)
        {
            using (var tasks = MultiTask.Create())
            {
                for (int i = 0; i < 1000; i++)
                {
                    string account = $"{role.Guid}{RandomX.I.Select(100000, 999999)}";
                    tasks.Add(SaveAccount(account, role));
                }
                await tasks.Run();
            }
        }

        /// <summary>
        /// Binds the login account to the role (with the test accounts' password).
        /// </summary>
        internal static async ETTask SaveAccount(string account, Role role)
        {
            await RoleSystem.RegisterAccount(account, "123456", role.DistId, role.Guid);
        }

        /// <summary>
        /// Repairs slot 0 only, treating the unit's slot as the source. A slot pointing to a
        /// missing emblem is cleared, and an existing emblem gets its Equiper set back to this
        /// unit. If several units hold the same emblem, the last unit visited sets its Equiper.
        /// </summary>
        internal static void FixEmblemEquiper(AReplCommandProvider.ExecutionContext context, Role role)
        {
            foreach (UnitEns unit in role.UnitContainer.Values)
            {
                if (unit.GetEmblem(0) > 0)
                {
                    long emblemIid = unit.GetEmblem(0);
                    EmblemEns emblemEns = role.Emblems.Get(emblemIid);
                    if (emblemEns == null)
                    {
                        unit.SetEmblem(0, 0);
                        context.Print($"设置错误纹章成功：{unit.UnitId}");
                    }
                    else
                    {
                        emblemEns.Equiper = unit.IID;
                        context.Print($"修复错误纹章成功：{emblemEns.ClassId}");
                    }
                }
            }
        }

        /// <summary>
        /// Finds emblems worn in more than one slot (slots 0 and 1 of every unit) and keeps only
        /// the wearer with the highest Power. During the scan, slots that point to emblems the role
        /// no longer has are cleared. Only unit slots change here; the emblem's own Equiper field
        /// is left as it is.
        /// </summary>
        internal static void FixDuplicateEmblems(AReplCommandProvider.ExecutionContext context, Role role)
        {
            Dictionary<long, List<(long unit, long power, int slot)>> wearersByEmblem = new Dictionary<long, List<(long, long, int)>>();

            foreach (UnitEns unit in role.UnitContainer.Values)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (unit.GetEmblem(i) > 0)
                    {
                        long emblemIid = unit.GetEmblem(i);
                        EmblemEns emblemEns = role.Emblems.Get(emblemIid);
                        if (emblemEns == null)
                        {
                            unit.SetEmblem(i, 0);
                        }
                        else
                        {
                            if (!wearersByEmblem.ContainsKey(emblemIid))
                            {
                                wearersByEmblem.Add(emblemIid, new List<(long unit, long power, int slot)>());
                            }
                            // Each wearer is recorded as unit IID, power and slot, so one unit
                            // wearing the same emblem in both slots gives two entries.
                            wearersByEmblem[emblemIid].Add((unit.IID, unit.Power, i));
                        }
                    }
                }
            }

            // The count is 0 only when no unit wears an existing emblem. When there are wearers
            // but no duplicates, nothing is printed.
            if (wearersByEmblem.Count <= 0)
            {
                context.Print("没有需要处理的重复纹章");
                return;
            }

            List<long> keys = new List<long>(wearersByEmblem.Keys);
            foreach (long key in keys)
            {
                List<(long unit, long power, int slot)> equips = wearersByEmblem[key];
                if (equips.Count > 1)
                {
                    // Sorted by Power, highest first, and index 0 keeps the emblem. With wearers
                    // of power 1200 and 900, the 900 unit's slot is cleared. The order among equal
                    // powers is not fixed by List.Sort.
                    equips.Sort((a, b) => b.power.CompareTo(a.power));
                    for (int i = 1; i < equips.Count; i++)
                    {
                        UnitEns unit = role.GetUnit(equips[i].unit);
                        if (unit != null)
                        {
                            unit.SetEmblem(equips[i].slot, 0);
                            context.Print($"修复玩家重复装备纹章：unit->{unit.IID} slot->{equips[i].slot}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverse of FixEmblemEquiper: an emblem whose Equiper names a unit the role no longer has
        /// is unequipped by setting Equiper to 0. Emblems with Equiper 0 are skipped.
        /// </summary>
        internal static void FixOrphanEmblems(AReplCommandProvider.ExecutionContext context, Role role)
        {
            foreach (EmblemEns emblem in role.Emblems.Values)
            {
                if (emblem.Equiper > 0)
                {
                    UnitEns unit = role.GetUnit(emblem.Equiper);
                    if (unit == null)
                    {
                        emblem.Equiper = 0;
                        context.Print($"修复玩家英雄不存在的纹章：emblem->{emblem.IID} ");
                    }
                }
            }
        }

        /// <summary>
        /// Sends one push to the role's stored FirebaseToken. A null or empty token stops the
        /// command before any push is sent.
        /// </summary>
        internal static void PushNotificationToRole(AReplCommandProvider.ExecutionContext context, Role role, string title, string content)
        {
            if (string.IsNullOrEmpty(role.SerProfile.FirebaseToken))
            {
                context.Print("玩家不存在推送token");
                return;
            }
            PushNotificationSystem.PushNotification(SingleComponent<PushNotificationComponent>.Instance,
                    role.SerProfile.FirebaseToken, title, content);

            context.Print("推送玩家成功：" + role.SerProfile.FirebaseToken);
        }

        /// <summary>
        /// Clears equipped chips in slots 1 to 4 of one team and counts main and child chips
        /// separately. A slot holding both is cleared with a single ClearEquipSlot call and adds 2
        /// to removed.
        /// </summary>
        internal static void UnloadEngramTeam(AReplCommandProvider.ExecutionContext context, Role role, int teamId)
        {
            TeamType sourceTeamType = ConvertToEngramForgeTeamType(teamId);
            TeamType teamType = sourceTeamType.NormalizeEquipTeamType();
            // When normalization yields TeamType.None, the command stops before any slot is read
            // or cleared.
            if (teamType == TeamType.None)
            {
                context.Print($"{App.Name}-{role.Name}-{role.Guid} 芯片队伍卸载失败：teamId:{teamId}，teamType:{sourceTeamType} 映射到共享/默认芯片方案，为避免误清主队已跳过。");
                return;
            }

            EngramForgeInfo info = role.EngramForgeInfo;
            if (info == null)
            {
                context.Print($"{App.Name}-{role.Name}-{role.Guid} 芯片系统数据为空。");
                return;
            }

            int removed = 0;
            List<string> removedSlots = new List<string>();
            for (int i = 1; i <= 4; i++)
            {
                long mainIid = info.GetEquipIid(teamType, i);
                long childIid = info.GetEquipChildIid(teamType, i);
                // Empty slots are skipped, so ClearEquipSlot runs only on slots that hold at least
                // one chip.
                if (mainIid <= 0 && childIid <= 0)
                {
                    continue;
                }

                info.ClearEquipSlot(teamType, i);

                if (mainIid > 0)
                {
                    removed++;
                    removedSlots.Add($"槽位{i}:芯片={mainIid}");
                }

                if (childIid > 0)
                {
                    removed++;
                    removedSlots.Add($"槽位{i}:附着芯片={childIid}");
                }
            }

            // removed is 0 when the team had no chips. That case prints a separate message.
            if (removed <= 0)
            {
                context.Print($"{App.Name}-{role.Name}-{role.Guid} 指定芯片队伍没有已安装芯片：teamId:{teamId}，teamType:{teamType}");
                return;
            }

            context.Print($"{App.Name}-{role.Name}-{role.Guid} 已卸载芯片队伍：teamId:{teamId}，teamType:{teamType}，数量:{removed}，{string.Join("，", removedSlots)}");
        }

        /// <summary>
        /// Sets every drone to Level 1 and BreakLevel 0 with no refund. The cultivate refresh and
        /// extra message are issued once, after the loop, and count is the number of drones.
        /// </summary>
        internal static void ResetDroneLevels(AReplCommandProvider.ExecutionContext context, Role role)
        {
            int count = 0;
            foreach (DroneEns drone in role.DroneContainer.Values)
            {
                drone.Level = 1;
                drone.BreakLevel = 0;
                count++;
            }

            role.CultivateData.RefreshDrone();
            role.AddExtraMessage((int)ExtraMessageType.Cultivate, 44L);
            context.Print($"重置玩家无人机等级成功：{role.Guid}:{role.Name}，数量：{count}");
        }

        /// <summary>
        /// Takes amount chips of chipId from the role, in this order: bag chips, then decomposing
        /// bag copies of equipId, then taking off worn copies one at a time and decomposing them.
        /// remain is shared by all local functions and holds how many chips are still owed. On a
        /// shortfall, chips already taken stay taken and only a log is written.
        /// </summary>
        internal static void DeductEquipChips(AReplCommandProvider.ExecutionContext context, Role role, int chipId, int equipId, int amount)
        {
            Player player = role.Player;
            // The equip type, taken from equipId, is passed to every decomposition to get its chip
            // yield.
            EquipType equipType = ItemConfigCategory.Instance.GetEquipType(equipId);
            string prefix = $"{App.Name}-{role.Name}-{role.Guid}";
            int remain = amount;

            // 先收集英雄装备。只有在背包碎片不足时，才脱下英雄身上的目标装备。
            List<HeroEquipEns> heroEquips = CollectHeroEquips();
            LogDecompose($"{prefix}开始扣除装备碎片{chipId}x{amount}，背包碎片{role.GetItemNum(chipId)}个，背包装备{equipId}共{CollectBagEquips().Count}条，英雄穿戴{heroEquips.Count}件");

            // 1. 优先使用已有装备碎片，避免脱装备。
            CostExistingChip("背包碎片");
            if (remain > 0)
            {
                // CollectBagEquips returns a new list, so CostEquip inside the loop does not
                // change the collection being iterated.
                foreach (EquipEns equip in CollectBagEquips())
                {
                    if (remain <= 0)
                    {
                        break;
                    }

                    DecomposeBagEquip(equip, "背包装备");
                    CostExistingChip("分解背包装备");
                }
            }

            if (remain > 0)
            {
                foreach (HeroEquipEns heroEquip in heroEquips)
                {
                    if (remain <= 0)
                    {
                        break;
                    }

                    ExpelHeroEquip(heroEquip);
                    // After each take-off, every bag copy of equipId is decomposed with no check
                    // on remain between them. Only the stacked case inside DecomposeBagEquip
                    // limits its count by remain.
                    foreach (EquipEns equip in CollectBagEquips())
                    {
                        DecomposeBagEquip(equip, "脱下的英雄装备");
                    }

                    CostExistingChip("分解脱下的英雄装备");
                }
            }

            if (remain > 0)
            {
                LogDecompose($"{prefix}所有装备{equipId}已脱下分解，装备碎片{chipId}仍不足，已扣除{amount - remain}个，剩余需要扣除{remain}个");
                return;
            }

            LogDecompose($"{prefix}扣除装备碎片{chipId}成功，共扣除{amount}个，当前背包剩余{role.GetItemNum(chipId)}个");
            return;

            // Costs the smaller of remain and the bag count. With remain 25 and 10 in the bag, 10
            // are costed and remain becomes 15. It does nothing when either is 0.
            void CostExistingChip(string source)
            {
                if (remain <= 0)
                {
                    return;
                }

                int bagCount = role.GetItemNum(chipId);
                int cost = Math.Min(remain, bagCount);
                if (cost <= 0)
                {
                    return;
                }

                role.CostItem(chipId, cost, "GM", true);
                remain -= cost;
                LogDecompose($"{prefix}[{source}]扣除装备碎片{chipId}x{cost}，剩余需要扣除{remain}个");
            }

            // A new list of bag equips whose ClassId equals equipId.
            List<EquipEns> CollectBagEquips()
            {
                List<EquipEns> result = new List<EquipEns>();
                foreach (EquipEns equip in player.Equips.Values)
                {
                    if (equip.ClassId == equipId)
                    {
                        result.Add(equip);
                    }
                }
                return result;
            }

            List<HeroEquipEns> CollectHeroEquips()
            {
                List<HeroEquipEns> result = new List<HeroEquipEns>();
                foreach (HeroEquipEns heroEquip in player.HeroEquips.Values)
                {
                    if (heroEquip.ClassId == equipId)
                    {
                        result.Add(heroEquip);
                    }
                }
                return result;
            }

            void DecomposeBagEquip(EquipEns equip, string source)
            {
                int decomposeNum = equip.Amount;
                // Stacked non-unaided equips are decomposed only as far as remain needs, each
                // giving the chips one of them decomposes into. With remain 25 and 10 chips each,
                // needPerEquip is 3 (ceiling division) and 30 chips are granted.
                if (!equip.IsUnaided && decomposeNum > 1)
                {
                    // Math.Max keeps chips at least 1, so the ceiling division never divides by
                    // zero. An equip that yields no chipId still grants 1 per unit decomposed.
                    int chips = Math.Max(1, EquipHelper.GetEquipDecompose(equip, equipType).GetAmount(chipId));
                    int needPerEquip = (remain + chips - 1) / chips;
                    decomposeNum = Math.Min(decomposeNum, Math.Max(needPerEquip, 1));
                    RewardInfos reward = new RewardInfos();
                    reward.Add(chipId, chips * decomposeNum);
                    DA.LogEquipOper(player, equip, (int)EquipOpType.Alone, 0, equip.Level);
                    player.CostEquip(equip.Index, decomposeNum, "GM");
                    player.GiveBonus(reward, "GM");
                    LogDecompose($"{prefix}[{source}]分解装备{equipId}x{decomposeNum}（IID:{equip.IID} 等级:{equip.Level} 星级:{equip.Star} 精炼:{equip.SLevel} 觉醒:{equip.Awake}），获得碎片{reward.GetAmount(chipId)}个");
                    return;
                }

                // A single or unaided equip is fully decomposed with the full reward from
                // GetEquipDecompose, and all of its Amount is consumed.
                RewardInfos decompose = EquipHelper.GetEquipDecompose(equip, equipType, true);
                DA.LogEquipOper(player, equip, (int)EquipOpType.Alone, 0, equip.Level);
                player.CostEquip(equip.Index, decomposeNum, "GM");
                player.GiveBonus(decompose, "GM");
                LogDecompose($"{prefix}[{source}]分解装备{equipId}x{decomposeNum}（IID:{equip.IID} 等级:{equip.Level} 星级:{equip.Star} 精炼:{equip.SLevel} 觉醒:{equip.Awake}），获得碎片{decompose.GetAmount(chipId)}个");
            }

            void ExpelHeroEquip(HeroEquipEns heroEquip)
            {
                // The unit is looked up before TakeOffEquip, so the log and extra message still
                // refer to the wearer.
                UnitEns unit = player.GetUnit(heroEquip.Equiper);
                player.TakeOffEquip(heroEquip.IID, false);
                if (unit != null)
                {
                    player.AddExtraMessage((int)ExtraMessageType.TakeOffEquip, unit.IID);
                    // Equip resonance is refreshed only when the unit takes part in resonance.
                    // Task progress is refreshed after every take-off.
                    if (player.ResonanceInfo.UnitInResonance(unit.IID))
                    {
                        player.ResonanceInfo.RefreshEquipResonance(false);
                    }
                }

                role.RefreshTaskProg((int)TaskType.EquipUp);
                role.RefreshTaskProg((int)TaskType.CreateEquip);
                // A missing unit is logged with UnitId 0.
                LogDecompose($"{prefix}脱下英雄{unit?.UnitId ?? 0}({heroEquip.Equiper})的装备{equipId}（IID:{heroEquip.IID} 等级:{heroEquip.Level} 星级:{heroEquip.Star}）");
            }

            // Every step goes both to the console output and to Log.Info.
            void LogDecompose(string msg)
            {
                context.Print(msg);
                Log.Info(msg);
            }
        }

        /// <summary>
        /// Parameters of a log search. All of them are set once in the constructor and only read
        /// afterwards.
        /// </summary>
        private sealed class LogSearchRequest
        {
            public string Category { get; }
            public string[] Keywords { get; }
            public DateTime StartTime { get; }
            public DateTime EndTime { get; }
            public LogSearchCursor Cursor { get; }
            public int MatchCount { get; }
            public int ContextLines { get; }
            public string QueryKey { get; }

            public LogSearchRequest(string category, string[] keywords, DateTime startTime, DateTime endTime,
                    LogSearchCursor cursor, int matchCount, int contextLines, string queryKey)
            {
                Category = category;
                Keywords = keywords;
                StartTime = startTime;
                EndTime = endTime;
                Cursor = cursor;
                MatchCount = matchCount;
                ContextLines = contextLines;
                QueryKey = queryKey;
            }
        }

        /// <summary>
        /// Position for resuming a search: query key, time range in ticks, file, byte offset, line
        /// number and last seen time. All are set once.
        /// </summary>
        private sealed class LogSearchCursor
        {
            public string QueryKey { get; }
            public long StartTicks { get; }
            public long EndTicks { get; }
            public string FileName { get; }
            public long Offset { get; }
            public long LineNumber { get; }
            public long LastTimeTicks { get; }

            public LogSearchCursor(string queryKey, long startTicks, long endTicks, string fileName, long offset,
                    long lineNumber, long lastTimeTicks)
            {
                QueryKey = queryKey;
                StartTicks = startTicks;
                EndTicks = endTicks;
                FileName = fileName;
                Offset = offset;
                LineNumber = lineNumber;
                LastTimeTicks = lastTimeTicks;
            }
        }

        /// <summary>
        /// Mutable results and counters for one search page. RecordKeys uses ordinal string
        /// comparison. NextCursor starts empty and BudgetReason starts as "none".
        /// </summary>
        private sealed class LogSearchPage
        {
            public readonly List<LogSearchRecord> Records = new List<LogSearchRecord>();
            public readonly HashSet<string> RecordKeys = new HashSet<string>(StringComparer.Ordinal);
            public int MatchCount;
            public int FilesScanned;
            public long BytesScanned;
            public int OutputBytes;
            public bool Complete;
            public bool ContextTruncated;
            public bool FileSetTruncated;
            public string NextCursor = string.Empty;
            public string BudgetReason = "none";
        }

        private sealed class LogSearchRecord
        {
            public string FileName { get; }
            public long LineNumber { get; }
            public string Time { get; }
            public string Kind { get; }
            public int MatchNumber { get; }
            public bool Truncated { get; }
            public string Text { get; }

            public LogSearchRecord(string fileName, long lineNumber, string time, string kind, int matchNumber,
                    bool truncated, string text)
            {
                FileName = fileName;
                LineNumber = lineNumber;
                Time = time;
                Kind = kind;
                MatchNumber = matchNumber;
                Truncated = truncated;
                Text = text;
            }

            /// <summary>
            /// Returns a copy with only Kind and MatchNumber replaced and every other field carried
            /// over. The original record is not changed.
            /// </summary>
            public LogSearchRecord WithKind(string kind, int matchNumber)
            {
                return new LogSearchRecord(FileName, LineNumber, Time, kind, matchNumber, Truncated, Text);
            }
        }

        /// <summary>
        /// Starts num registrations at once, each with the prefix plus a random suffix, and awaits
        /// all of them. Because the results go into sets, repeated names or guids collapse, so the
        /// sets can end up smaller than num.
        /// </summary>
        private static async ETTask RegisterTestAccounts(string prefix, HashSet<string> accounts, HashSet<string> roles, int num)
        {
            using (var tasks = MultiTask.Create())
            {
                for (int i = 0; i < num; i++)
                {
                    string account = $"{prefix}{RandomX.I.Select(100000, 999999)}";
                    tasks.Add(RegisterTestAccount(accounts, roles, account));
                }
                await tasks.Run();
            }
        }

        private static async ETTask RegisterTestAccount(HashSet<string> accounts, HashSet<string> roles, string account)
        {
            // A null role guid means registration failed, and the account is left out of both
            // sets.
            string roleGuid = await RoleSystem.RegisterAccount(account, "123456");
            if (roleGuid != null)
            {
                accounts.Add(account);
                roles.Add(roleGuid);
            }
        }

        /// <summary>
        /// Fetches one role file and records only failures in failure, keyed by the role string. A
        /// success leaves failure unchanged.
        /// </summary>
        internal async ETTask CheckRoleFile(AReplCommandProvider.ExecutionContext context, string role, int dist, DData failure)
        {
            DData data = await InternalGetRoleFile(context, role, dist);
            if (!AdminResult.IsSuccess(data))
            {
                failure.Set(role, data);
            }
        }
    }
}
