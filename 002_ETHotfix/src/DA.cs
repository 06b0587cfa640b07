using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The game's events for the data platform ("DataAcquisition"), sent through its consumer
    /// when the server has one.
    /// </summary>
    public static class DA
    {
        /// <summary>
        /// One card of a draw (type 99 wish, 98 shape): the idx-th of count under the draw's uid.
        /// </summary>
        public static void LogDraw(Player player, string uid, int type, int count, int[] heroes, int idx, int item, bool isHero, int oldPity, int newPity, bool isFree)
        {
            DataPlatformComponent.Instance?.DA?.Track("draw", new DData(
                "role_id", player.Guid, "role_name", player.Name, "dist", App.DistId, "draw_uid", uid, "draw_type", type,
                "draw_count", count, "heroes", heroes, "index", idx, "item", item, "is_hero", isHero,
                "old_pity", oldPity, "new_pity", newPity, "is_free", isFree));
        }

        public static void LogThroneOff(ThroneEns throne, long unitIid, int pos)
        {
            DataPlatformComponent.Instance?.DA?.Track("throne_off", new DData(
                "throne_id", throne.ClassId, "throne_level", throne.Level, "throne_star", throne.Star, "unit_uid", unitIid.UID(), "pos", pos));
        }

        public static void LogThroneRebirth(ThroneEns throne, int level, int star)
        {
            DataPlatformComponent.Instance?.DA?.Track("throne_rebirth", new DData(
                "throne_id", throne.ClassId, "level_before", level, "star_before", star));
        }

        public static void LogEquipOper(Player player, EquipEns equip, int op, int num, int level)
        {
            DataPlatformComponent.Instance?.DA?.Track("equip_oper", new DData(
                "role_id", player.Guid, "equip_id", equip.ClassId, "equip_uid", equip.IID.UID(), "op", op, "num", num, "level", level));
        }
    }
}
