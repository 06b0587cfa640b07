using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The game's analytics events, sent to the data platform (DataPlatformComponent.DA) when it
    /// runs.
    /// </summary>
    public static class DA
    {
        public static void LogThroneOff(ThroneEns throne, long unitIid, int pos)
        {
            SingleComponent<DataPlatformComponent>.Instance?.DA?.Track("throne_off", new Dictionary<string, object>
            {
                { "throne_id", throne.ClassId }, { "throne_level", throne.Level }, { "throne_star", throne.Star }, { "unit_uid", unitIid.UID() }, { "pos", pos },
            });
        }

        public static void LogThroneRebirth(ThroneEns throne, int level, int star)
        {
            SingleComponent<DataPlatformComponent>.Instance?.DA?.Track("throne_rebirth", new Dictionary<string, object>
            {
                { "throne_id", throne.ClassId }, { "level_before", level }, { "star_before", star },
            });
        }

        public static void LogEquipOper(Player player, EquipEns equip, int op, int num, int level)
        {
            SingleComponent<DataPlatformComponent>.Instance?.DA?.Track("equip_oper", new Dictionary<string, object>
            {
                { "role_id", player.Guid }, { "equip_id", equip.ClassId }, { "equip_uid", equip.IID.UID() }, { "op", op }, { "num", num }, { "level", level },
            });
        }
    }
}
