using System;

namespace ETModel
{
    /// <summary>
    /// The zone (group of servers) a world belongs to.
    /// </summary>
    public class WorldZone
    {
        /// <summary>
        /// Opening time (unix seconds) of the zone's newest server.
        /// </summary>
        public long LastOpenTime { get; set; } = App.OpenTime;

        /// <summary>
        /// Whether the god region's last season left a host (区服主) for the zone.
        /// </summary>
        public bool HasGodHost { get; set; }

        /// <summary>
        /// How many days the zone's newest server has been open at the given time; its opening day
        /// is day 1.
        /// </summary>
        public int GetZoneLastDays(long time)
        {
            DateTime open = DateMgr.Game.ToDate(this.LastOpenTime).Date;
            return (DateMgr.Game.ToDate(time).Date - open).Days + 1;
        }
    }
}
