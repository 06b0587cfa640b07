using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using ETModel;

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
        /// Registers an account for a role of the dist: the given role guid, else a new role made
        /// and saved now. Null when it is registered, else the error code.
        /// </summary>
        public static async ETTask<string> RegisterAccount(string account, string pwd, int dist, string guid)
        {
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(pwd))
            {
                return CodeDef.Data_Error;
            }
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
                guid = role.Guid;
            }
            await Redis.COMMON.SetAsync(AccountKey(account), Serializer.JsonText.Serialize(new DData("pwd", Hash(account, pwd), "dist", dist, "guid", guid)));
            return null;
        }

        /// <summary>
        /// Logs an account in, registering it with a new role when it has none: the role's player,
        /// or the error code when the password is wrong.
        /// </summary>
        public static async ETTask<(Player, string)> Login(string account, string pwd)
        {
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
            if (data.QueryString("pwd") != Hash(account, pwd))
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
        public const int Diamond = 1002;

        /// <summary>
        /// Adds items to the bag; a hero's unit id adds the hero that many times instead.
        /// </summary>
        public static void AddItem(this Role role, int itemId, int num, string src)
        {
            if (num <= 0)
            {
                return;
            }
            if (UnitConfigCategory.Instance.Get(itemId)?.IsHero == true)
            {
                for (int i = 0; i < num; i++)
                {
                    role.UnitContainer.Heroes.Add(itemId);
                }
                return;
            }
            role.Bag.Items[itemId] = role.GetItemNum(itemId) + num;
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
            long left = role.GetItemNum(itemId) - num;
            if (left > 0)
            {
                role.Bag.Items[itemId] = left;
            }
            else
            {
                role.Bag.Items.Remove(itemId);
            }
        }

        public static void Cost(this Role role, int itemId, int num, string src)
        {
            role.CostItem(itemId, num, src);
        }

        public static void UseDiamond(this Role role, int num, string src)
        {
            role.CostItem(Diamond, num, src);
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
