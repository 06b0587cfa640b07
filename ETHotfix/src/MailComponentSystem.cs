using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The local mail store. A mailbox (a role's guid, or "sysrole" for system mail) is a Redis
    /// hash of its mails by index under "&lt;role&gt;:mail"; "&lt;role&gt;:mail:ver" counts the
    /// indexes, so the box's version is its newest index.
    /// </summary>
    public static class MailComponentSystem
    {
        private static string BoxKey(string role)
        {
            return RedisConst.GenerateKey(role, "mail");
        }

        private static string VersionKey(string role)
        {
            return RedisConst.GenerateKey(role, "mail:ver");
        }

        /// <summary>
        /// Puts a mail in a box under the box's next index; that index.
        /// </summary>
        public static async ETTask<long> WriteAsync(this MailComponent self, string role, DData mail)
        {
            long index = await Redis.USER.IncrementAsync(VersionKey(role));
            var stored = new DData(mail.Count + 1);
            stored.Copy(mail);
            stored["index"] = index;
            await Redis.USER.HashSetAsync(BoxKey(role), index.ToString(), stored.ToString());
            return index;
        }

        public static async ETTask WriteEveryoneAsync(MailComponent self, DData mail)
        {
            await self.WriteAsync(MailComponent.SystemRole, mail);
        }

        public static void WriteMail(MailComponent self, string guid, DData mail)
        {
            self.WriteAsync(guid, mail).Coroutine();
        }

        public static void WriteMail(MailComponent self, string[] guids, DData mail)
        {
            foreach (string guid in guids)
            {
                WriteMail(self, guid, mail);
            }
        }

        public static void Post(EveryoneBody body)
        {
            WriteEveryoneAsync(SingleEntity<MailComponent>.Instance, body.Export()).Coroutine();
        }

        public static void Post(this Mail body, string guid)
        {
            WriteMail(SingleEntity<MailComponent>.Instance, guid, body.Export());
        }

        public static void Post(this Mail body, string[] guids)
        {
            WriteMail(SingleEntity<MailComponent>.Instance, guids, body.Export());
        }

        /// <summary>
        /// The box's mails with an index above fromVersion, and the box's version.
        /// </summary>
        public static async ETTask<MailRange> ReadRangeAsync(MailComponent self, string role, long fromVersion)
        {
            string version = await Redis.USER.GetAsync(VersionKey(role));
            var datas = new Dictionary<string, DData>();
            foreach (KeyValuePair<string, string> pair in await Redis.USER.HashGetAllAsync(BoxKey(role)))
            {
                if (long.Parse(pair.Key) > fromVersion)
                {
                    datas[pair.Key] = Serializer.JsonText.Deserialize<DData>(pair.Value);
                }
            }
            return new MailRange { Version = version == null ? 0 : long.Parse(version), Datas = datas };
        }

        public static async ETTask DeleteMailAsync(MailComponent self, string role, string index)
        {
            await Redis.USER.HashDeleteAsync(BoxKey(role), new[] { index });
        }

        public static async ETTask DeleteMailAsync(MailComponent self, string role, string[] indexes)
        {
            await Redis.USER.HashDeleteAsync(BoxKey(role), indexes);
        }

        /// <summary>
        /// Deletes the box's mails of a title; how many there were.
        /// </summary>
        public static async ETTask<int> DeleteMailByTitleAsync(MailComponent self, string role, string title)
        {
            MailRange mails = await ReadRangeAsync(self, role, 0);
            string[] indexes = mails.Datas.Where(pair => pair.Value.QueryString("title") == title).Select(pair => pair.Key).ToArray();
            if (indexes.Length == 0)
            {
                return 0;
            }
            return (int)await Redis.USER.HashDeleteAsync(BoxKey(role), indexes);
        }

        /// <summary>
        /// Empties the box; its indexes go on from where they were.
        /// </summary>
        public static async ETTask ClearAsync(MailComponent self, string role)
        {
            await Redis.USER.RemoveKeyAsync(BoxKey(role));
        }
    }
}
