using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ETModel;
using Newtonsoft.Json;

namespace ETHotfix
{
    /// <summary>
    /// Accounts and their roles. An account is kept in Redis (COMMON, "account:&lt;account&gt;") with
    /// a salted hash of its password, its dist and its role's guid.
    /// </summary>
    public static class RoleSystem
    {
        private static string AccountKey(string account) => "account:" + account;

        private static string Hash(string account, string pwd)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(account + "\n" + pwd)));
        }

        public static async ETTask<DData> GetAccount(string account)
        {
            string json = await Redis.COMMON.GetAsync(AccountKey(account));
            return json == null ? null : Serializer.JsonText.Deserialize<DData>(json);
        }

        /// <summary>
        /// Registers an account for a role of the dist: the given role guid, else a new role made,
        /// named and saved now. Null when it is registered, else the error code. Registrations of
        /// one account run one after another.
        /// </summary>
        public static async ETTask<string> RegisterAccount(string account, string pwd, int dist, string guid)
        {
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(pwd))
            {
                return CodeDef.Data_Error;
            }
            using CoroutineLock accountLock = await CoroutineLockComponent.Instance.Wait(CoroutineLockType.Account, account.GetHashCode(), $"{nameof(RegisterAccount)}({account})");
            if (await GetAccount(account) != null)
            {
                return CodeDef.Account_Exists;
            }
            if (guid == null)
            {
                var role = new Role { Id = IdGenerater.GenerateId() };
                role.Profile.Name = "指挥官" + role.Guid;
                role.Figure.DistId = dist;
                await SingleComponent<PlayerComponent>.Instance.Save(role);
                await SingleComponent<NameComponent>.Instance.SetRoleName(role.Guid, role.Profile.Name);
                guid = role.Guid;
            }
            await Redis.COMMON.SetAsync(AccountKey(account), Serializer.JsonText.Serialize(new DData("pwd", Hash(account, pwd), "dist", dist, "guid", guid)));
            await Redis.COMMON.SetAsync(RoleAccountKey(guid), account);
            return null;
        }

        /// <summary>
        /// Registers an account with a new role of this dist: the role's guid, or null when it
        /// could not be registered.
        /// </summary>
        public static async ETTask<string> RegisterAccount(string account, string pwd)
        {
            if (await RegisterAccount(account, pwd, App.DistId, null) != null)
            {
                return null;
            }
            return (await GetAccount(account)).QueryString("guid");
        }

        /// <summary>
        /// The account of each role, kept beside the accounts ("roleaccount:&lt;guid&gt;").
        /// </summary>
        private static string RoleAccountKey(string guid) => "roleaccount:" + guid;

        /// <summary>
        /// Moves the role to a new account: its account is renamed and keeps its password (the
        /// hash's salt stays the first account name). Null when moved, else the error code.
        /// </summary>
        public static async ETTask<string> MoveAccount(string guid, string account)
        {
            using CoroutineLock accountLock = await CoroutineLockComponent.Instance.Wait(CoroutineLockType.Account, account.GetHashCode(), $"{nameof(MoveAccount)}({account})");
            string old = await Redis.COMMON.GetAsync(RoleAccountKey(guid));
            DData data = old == null ? null : await GetAccount(old);
            if (data == null)
            {
                return CodeDef.Account_Not_Found;
            }
            if (await GetAccount(account) != null)
            {
                return CodeDef.Account_Exists;
            }
            data.Set("salt", data.QueryString("salt", old));
            await Redis.COMMON.SetAsync(AccountKey(account), Serializer.JsonText.Serialize(data));
            await Redis.COMMON.SetAsync(RoleAccountKey(guid), account);
            await Redis.COMMON.RemoveKeyAsync(AccountKey(old));
            Log.Info($"{guid} moved from account {old} to {account}");
            return null;
        }

        /// <summary>
        /// Makes the role of dstGuid a copy of the source role's data, under the name.
        /// </summary>
        public static async ETTask CopyRole(Player src, string dstGuid, string name)
        {
            Player dst = await SingleComponent<PlayerComponent>.Instance.GetOrLoad(dstGuid.UID());
            if (dst == null)
            {
                throw new ArgumentException($"no role {dstGuid}");
            }
            Role copy = JsonConvert.DeserializeObject<Role>(JsonConvert.SerializeObject(src.Role, PlayerComponent.PartSettings), PlayerComponent.PartSettings);
            await dst.ExecuteAction(role =>
            {
                foreach (FieldInfo part in Role.Parts)
                {
                    part.SetValue(role, part.GetValue(copy));
                }
                role.Profile.Name = name;
            }, nameof(CopyRole));
            await SingleComponent<NameComponent>.Instance.SetRoleName(dstGuid, name);
            await SingleComponent<PlayerComponent>.Instance.Save(dst.Role);
            dst.RecycleIfInactive(false);
        }

        /// <summary>
        /// Logs an account in, registering it with a new role when it has none: the role's player,
        /// or the error code when the password is wrong. Logins of one account run one after
        /// another.
        /// </summary>
        public static async ETTask<(Player, string)> Login(string account, string pwd)
        {
            using CoroutineLock loginLock = await CoroutineLockComponent.Instance.Wait(CoroutineLockType.Login, (account ?? "").GetHashCode(), $"{nameof(Login)}({account})");
            DData data = await GetAccount(account);
            if (data == null)
            {
                string error = await RegisterAccount(account, pwd, App.DistId, null);
                if (error != null)
                {
                    return (null, error);
                }
                data = await GetAccount(account);
            }
            if (data.QueryString("pwd") != Hash(data.QueryString("salt", account), pwd))
            {
                return (null, CodeDef.Account_Password_Error);
            }
            Player player = await SingleComponent<PlayerComponent>.Instance.GetOrLoad(data.QueryString("guid").UID());
            if (player == null)
            {
                return (null, CodeDef.Data_Error);
            }
            await EventSystem.Instance.RunAsync(new AsyncEvent.EnterWorld { Role = player.Role });
            return (player, null);
        }

        /// <summary>
        /// The item id of diamonds.
        /// </summary>
        public const int Diamond = Role.Diamond;

        /// <summary>
        /// Adds items to the bag; a hero's unit id adds the hero that many times instead, and an
        /// equip goes on its stack of bag equips.
        /// </summary>
        public static void AddItem(this Role role, int itemId, int num, string src)
        {
            if (num <= 0)
            {
                return;
            }
            UnitConfig unit = UnitConfigCategory.Instance.Get(itemId);
            if (unit?.IsHero == true)
            {
                for (int i = 0; i < num; i++)
                {
                    role.UnitContainer.Add(itemId, unit.Quality);
                }
                return;
            }
            if (ItemConfigCategory.Instance.GetItemType(itemId) == ItemType.Equip)
            {
                EquipEns stack = role.Equips.Get(itemId) ?? role.Equips.Add(new EquipEns { IID = itemId, ClassId = itemId, Amount = 0 });
                stack.Amount += num;
                return;
            }
            role.SetItemNum(itemId, (long)role.GetItemNum(itemId) + num);
        }

        public static bool CheckCost(this Role role, int itemId, int num)
        {
            return num >= 0 && role.GetItemNum(itemId) >= num;
        }

        /// <summary>
        /// Null when the role holds enough of the item, else the error code.
        /// </summary>
        public static string CheckCostX(this Role role, int itemId, int num)
        {
            if (role.CheckCost(itemId, num))
            {
                return null;
            }
            return itemId == Diamond ? CodeDef.NotEnough_Diamond : CodeDef.NotEnough_Item;
        }

        public static bool CheckDiamond(this Role role, int num)
        {
            return role.CheckCost(Diamond, num);
        }

        /// <summary>
        /// Takes items from the bag; taking more than the role holds throws, so callers check first.
        /// </summary>
        public static void CostItem(this Role role, int itemId, int num, string src, bool log = true)
        {
            if (!role.CheckCost(itemId, num))
            {
                throw new InvalidOperationException($"{role.Guid} holds {role.GetItemNum(itemId)} of item {itemId}, not {num} ({src})");
            }
            role.SetItemNum(itemId, role.GetItemNum(itemId) - num);
        }

        public static void Cost(this Role role, int itemId, int num, string src)
        {
            role.CostItem(itemId, num, src);
        }

        public static void UseDiamond(this Role role, int num, string src)
        {
            role.CostItem(Diamond, num, src);
        }

        public static void AddDiamond(this Role role, int num, string src)
        {
            role.AddItem(Diamond, num, src);
        }

        /// <summary>
        /// Works a task type's progress out again from the role's data.
        /// </summary>
        public static void RefreshTaskProg(this Role role, int type)
        {
            long prog = 0;
            switch (type)
            {
                case TaskType.EquipUp:
                    foreach (HeroEquipEns equip in role.HeroEquips.Values)
                    {
                        prog += equip.Level;
                    }
                    break;
                case TaskType.CreateEquip:
                    prog = role.HeroEquips.Items.Count;
                    foreach (EquipEns equip in role.Equips.Values)
                    {
                        prog += equip.Amount;
                    }
                    break;
            }
            role.Task.Records[type] = prog;
        }

        /// <summary>
        /// Gives a reward, which the next reply shows (ExportBonus).
        /// </summary>
        public static void GiveBonus(this Role role, int itemId, int num, string src, int flag = 0)
        {
            role.GiveBonus(BonusInfo.Build(itemId, num, 0), src, flag);
        }

        public static void GiveBonus(this Role role, BonusInfo bonus, string src, int flag = 0)
        {
            role.AddItem(bonus.ItemId, bonus.Count, src);
            role.PendingBonus.Add(bonus);
        }

        public static void GiveBonus(this Role role, List<BonusInfo> bonus, string src, int flag = 0)
        {
            foreach (BonusInfo info in bonus ?? new List<BonusInfo>())
            {
                role.GiveBonus(info, src, flag);
            }
        }

        /// <summary>
        /// Recruits num heroes of the draw type: the pity counters of param go in and come back,
        /// each hero joins the role, an orange one is broadcast (param's horn), and a paid draw
        /// goes to the charge records. The reply holds the heroes' unit ids ("cards").
        /// </summary>
        public static DData TryDraw(this Role role, DrawType type, int num, ref DrawParam param, string src)
        {
            var cards = new int[num];
            var exDrawTypes = new ExDrawType[num];
            param.MaxQuality = (int)Quality.Orange;
            DrawResult result = DrawHelper.Instance.PreDraw(ref param, cards, exDrawTypes, type);
            Dictionary<int, List<int>> pool = PlayerExtension.GetDrawPool(true, UnitRace.None);
            Dictionary<int, int> weights = DrawUnitPropConfigCategory.Instance.GetDrawWeights(param.SpecialTimes, (int)Quality.Orange, type);
            var drawn = new Dictionary<int, int>();
            for (int i = 0; i < num; i++)
            {
                int card = cards[i];
                if (card < 66)
                {
                    int quality = card;
                    card = DrawHelper.Instance.Select(role.Player, pool.GetValue(quality) ?? new List<int>(), drawn, weights, exDrawTypes[i]);
                    if (card == 0)
                    {
                        card = DrawHelper.Instance.Select(role.Player, pool.GetValue((int)Quality.Purple) ?? new List<int>(), drawn, weights);
                    }
                    drawn[card] = drawn.GetValueOrDefault(card) + 1;
                }
                cards[i] = card;
                role.AddItem(card, 1, src);
                if (param.HornType != HornType.None && UnitConfigCategory.Instance.Get(card)?.Quality.IsQualityGreaterOrEqual(Quality.Orange) == true)
                {
                    Api.Horn.SendDist(param.HornType, role.Name, param.Extra, card, 1);
                }
            }
            if (VER.EnableChargeRecord && !param.IsFree && param.ThemeId > 0)
            {
                Api.LogRecord.SendDraw(role.ActorId, param.ThemeId, param.StartTime, param.Cost, param.CostNum, cards, null);
            }
            return new DData("cards", cards, "guard", result.GuardSpecial);
        }

        /// <summary>
        /// Raises by add the progress of the role's open themes of the theme type kind (the
        /// themes that count it).
        /// </summary>
        public static void AddThemeProg(this Role role, int kind, int add = 1)
        {
            foreach (Theme theme in role.Themes.Values)
            {
                if (theme.IsOpening() && theme.GetConfig()?.ThemeId == kind)
                {
                    theme.ProgValue += add;
                }
            }
        }

        /// <summary>
        /// Adds to today's count of the kind.
        /// </summary>
        public static void AddDailyRecord(this Role role, int kind, int add)
        {
            Dictionary<int, int> records = role.Daily.Records;
            records[kind] = records.GetValueOrDefault(kind) + add;
        }

        /// <summary>
        /// The rewards given since the last export, for a reply ({id, num} each).
        /// </summary>
        public static object ExportBonus(this Role role)
        {
            DData[] bonus = BonusInfo.Export(role.PendingBonus, "");
            role.PendingBonus.Clear();
            return bonus;
        }
    
        public static void GiveBonus(this Role role, BonusType bonusType, int num, string src)
        {
            role.GiveBonus((int)bonusType, num, src);
        }

        /// <summary>
        /// Whether the feature (an UnlockConfig id) is open at the role's level.
        /// </summary>
        public static bool IsUnlock(this Role role, int id)
        {
            UnlockConfig config = UnlockConfigCategory.Instance?.Get(id);
            return config != null && role.Level >= config.Level;
        }

        public static void AddTaskRecord(this Role role, int type, int n = 1)
        {
            role.Task.Records[type] = role.Task.GetRecord(type) + n;
        }

        /// <summary>
        /// Keeps the best value of a task record.
        /// </summary>
        public static void SetTaskMaxRecord(this Role role, int type, int value)
        {
            if (value > role.Task.GetRecord(type))
            {
                role.Task.Records[type] = value;
            }
        }

        public static void AddDailyTaskProg(this Role role, int type, int n)
        {
            role.Task.DailyProgs[type] = role.Task.GetDailyProg(type) + n;
        }

        /// <summary>
        /// Starts the role's daily counts afresh when the game clock is in a later day than they
        /// count.
        /// </summary>
        public static void RefreshDaily(this Role role)
        {
            int today = DateMgr.Game.GetDayStartTime(DateMgr.Game.Now);
            role.Task.ResetDaily(today);
            role.CastlePeakInfo.ResetDaily(today);
            role.ZoneDanInfo.ResetDaily(today);
            foreach (Theme theme in role.Themes.Values)
            {
                theme.ResetDaily(today);
            }
        }

        public static bool IsFriend(this Role role, string guid)
        {
            return role.Friends.Guids.Contains(guid);
        }

        public static void AddZoneCupVoteCoin(this Role role, int num, string src)
        {
            role.ZoneCup.VoteCoin += num;
        }

        /// <summary>
        /// Takes cup vote coins; taking more than the role holds throws, so callers check first.
        /// </summary>
        public static void SubZoneCupVoteCoin(this Role role, int num, string src)
        {
            if (num < 0 || num > role.ZoneCup.VoteCoin)
            {
                throw new InvalidOperationException($"{role.Guid} holds {role.ZoneCup.VoteCoin} cup vote coins, not {num} ({src})");
            }
            role.ZoneCup.VoteCoin -= num;
        }
    }
}
