using System;
using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    public static class ZoneDestinyArenaCupComponentSystem
    {
        /// <summary>
        /// Begins the next cup season: no members, no groups.
        /// </summary>
        public static async ETTask<string> GMDestinyArenaCupSeasonBegin(this ZoneDestinyArenaCupComponent self)
        {
            self.Season++;
            self.Members.Clear();
            self.Groups.Clear();
            await ETTask.CompletedTask;
            return $"铁域模拟战第{self.Season}赛季开始";
        }

        /// <summary>
        /// Makes the groups agree with the members: a group entry of no member, of a member of
        /// another group or listed twice is dropped, and a member missing from its group is put
        /// in it. Each
        /// change is told to progress, then the count.
        /// </summary>
        public static async ETTask FixDestinyArenaCup(this ZoneDestinyArenaCupComponent self, Action<string> progress)
        {
            int fixes = 0;
            foreach (KeyValuePair<int, List<string>> group in self.Groups)
            {
                foreach (string guid in group.Value.Where((g, i) => !self.Members.TryGetValue(g, out int id) || id != group.Key || group.Value.IndexOf(g) != i).ToList())
                {
                    group.Value.Remove(guid);
                    progress($"分组{group.Key}移除成员{guid}");
                    fixes++;
                }
            }
            foreach (KeyValuePair<string, int> member in self.Members)
            {
                if (!self.Groups.TryGetValue(member.Value, out List<string> group))
                {
                    group = new List<string>();
                    self.Groups.Add(member.Value, group);
                }
                if (!group.Contains(member.Key))
                {
                    group.Add(member.Key);
                    progress($"分组{member.Value}加入成员{member.Key}");
                    fixes++;
                }
            }
            progress($"铁域模拟战第{self.Season}赛季修复完成：{fixes}处");
            await ETTask.CompletedTask;
        }
    }
}
