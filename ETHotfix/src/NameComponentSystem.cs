using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The names of roles and legions in Redis, both ways. The count of role names is the
    /// world's count of registered roles.
    /// </summary>
    public static class NameComponentSystem
    {
        public static async ETTask Load(this NameComponent self)
        {
            GameWorld.I.Misc.TotalRegister = (int)await Redis.COMMON.HashLengthAsync(NameComponent.RoleNames);
        }

        /// <summary>
        /// Names a role; a role named for the first time is a registered one more.
        /// </summary>
        public static async ETTask SetRoleName(this NameComponent self, string guid, string name)
        {
            if (!await SetName(NameComponent.RoleNames, NameComponent.RoleGuids, guid, name))
            {
                GameWorld.I.Misc.TotalRegister++;
            }
        }

        public static async ETTask SetLegionName(this NameComponent self, string guid, string name)
        {
            await SetName(NameComponent.LegionNames, NameComponent.LegionGuids, guid, name);
        }

        /// <summary>
        /// Sets both ways, dropping the old name's way back; whether it had a name before.
        /// </summary>
        private static async ETTask<bool> SetName(string names, string guids, string guid, string name)
        {
            string old = await Redis.COMMON.HashGetAsync(names, guid);
            if (old != null && await Redis.COMMON.HashGetAsync(guids, old) == guid)
            {
                await Redis.COMMON.HashDeleteAsync(guids, old);
            }
            await Redis.COMMON.HashSetAsync(names, guid, name);
            await Redis.COMMON.HashSetAsync(guids, name, guid);
            return old != null;
        }

        public static ETTask<string> GetNameByGuid(this NameComponent self, string guid)
        {
            return Redis.COMMON.HashGetAsync(NameComponent.RoleNames, guid);
        }

        /// <summary>
        /// The role of the name, or null.
        /// </summary>
        public static ETTask<string> GetGuidByName(this NameComponent self, string name)
        {
            return Redis.COMMON.HashGetAsync(NameComponent.RoleGuids, name);
        }

        public static ETTask<string[]> GetAllRoleGuids(this NameComponent self)
        {
            return Redis.COMMON.HashKeysAsync(NameComponent.RoleNames);
        }

        public static ETTask<string[]> GetAllLegionGuids(this NameComponent self)
        {
            return Redis.COMMON.HashKeysAsync(NameComponent.LegionNames);
        }

        /// <summary>
        /// The next n numbers that default names end with, never given before.
        /// </summary>
        public static List<int> GetValues(this NameComponent self, int n)
        {
            long last = Redis.COMMON.Increment(NameComponent.Values, n);
            var values = new List<int>(n);
            for (long v = last - n + 1; v <= last; v++)
            {
                values.Add((int)v);
            }
            return values;
        }
    }
}
