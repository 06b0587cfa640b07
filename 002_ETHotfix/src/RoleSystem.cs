using System;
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
    }
}
