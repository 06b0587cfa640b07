using System;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Red packets: a role sends one (its config's reward split into shares); the roles of the
    /// server (of the sender's legion, when it has one) grab a share each until none is left.
    /// </summary>
    public static class RedPacketComponentSystem
    {
        public const int DailyGrabTimes = 10;

        /// <summary>
        /// Puts a packet up; its unique id.
        /// </summary>
        public static string AddPacket(this RedPacketComponent self, string guid, string name, int distId, int themeId, int cfgId, int value, int share, int key, string legionGuid)
        {
            RedPacketConfig config = RedPacketConfigCategory.Instance.Get(cfgId);
            string unique = IdGenerater.GenerateId().UID();
            self.Packets[unique] = new DData("unique", unique, "guid", guid, "name", name, "dist", distId, "theme", themeId, "cfg", cfgId,
                "value", value, "share", share, "key", key, "legion", legionGuid, "item", config.ItemId, "left", config.Num,
                "time", DateMgr.Game.Now, "grabs", new DData());
            return unique;
        }

        /// <summary>
        /// Shows a packet, or (open) grabs a share of it for the role: the packet, with the share
        /// got ("num") and the rewards ("bonus"). A grab from a request (isReward) counts against
        /// the role's daily grabs.
        /// </summary>
        public static async ETTask<DData> TryRewardRedPacket(this RedPacketComponent self, Role role, string unique, bool open, bool isReward)
        {
            await ETTask.CompletedTask;
            if (unique == null || !self.Packets.TryGetValue(unique, out DData packet))
            {
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            }
            string legion = packet.QueryString("legion");
            if (legion != null && legion != role.Legion?.Guid)
            {
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            }
            DData grabs = packet.QueryData("grabs");
            if (!open)
            {
                return Copy(packet);
            }
            if (isReward && role.Daily.RedPacketDailyTimes >= DailyGrabTimes)
            {
                return ResponseUtil.CommonError(CodeDef.Activity_NoTimes);
            }
            if (grabs.ContainsKey(role.Guid))
            {
                return ResponseUtil.CommonError(CodeDef.Activity_Bonused);
            }
            int sharesLeft = packet.QueryInt("share") - grabs.Count;
            int left = packet.QueryInt("left");
            if (sharesLeft <= 0 || left <= 0)
            {
                return ResponseUtil.CommonError(CodeDef.Activity_AllBonused);
            }
            // The last share takes what is left; another takes up to twice the mean of what is
            // left, keeping one for each share after it.
            int num = sharesLeft == 1 ? left : Math.Clamp(RandomX.I.Next(1, 2 * left / sharesLeft + 1), 1, left - sharesLeft + 1);
            packet.SetInt("left", left - num);
            grabs.SetInt(role.Guid, num);
            role.Daily.RedPacketDailyTimes++;
            role.GiveBonus(packet.QueryInt("item"), num, isReward ? "领取红包" : "发送红包");
            DData reply = Copy(packet);
            reply.SetInt("num", num);
            reply.Set("bonus", role.ExportBonus());
            return reply;
        }

        private static DData Copy(DData packet)
        {
            var copy = new DData(packet.Count);
            copy.Copy(packet);
            return copy;
        }
    }
}
