using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The Castle Peak ladder of this server (its data, the daily ladder timer and the weekly god
    /// region timer) and the challenges being fought.
    /// </summary>
    public class CastlePeakComponent : SingleComponent<CastlePeakComponent>
    {
        public CastlePeak Data;
        public ChainTimer Timer;
        public ChainTimer GodTimer;

        public readonly Dictionary<long, CastlePeakBattle> Battles = new Dictionary<long, CastlePeakBattle>();

        /// <summary>
        /// The actors (above the first region) in a battle now.
        /// </summary>
        public readonly HashSet<long> BusyList = new HashSet<long>();
    }
}
