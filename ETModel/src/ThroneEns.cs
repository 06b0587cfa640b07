using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// An activated throne: the units in its slots (0 for an empty one), the throne it injects
    /// into (Inject, a throne config id) or whether one injects into it, its star, level and the
    /// power its attributes give.
    /// </summary>
    public class ThroneEns : Ens
    {
        public List<long> Units = new List<long>();
        public int Inject;
        public bool Injected;
        public int Star;
        public int Level = 1;
        public long Power;

        /// <summary>
        /// The slot the unit sits in, -1 for none.
        /// </summary>
        public int GetUnitPos(long iid)
        {
            return this.Units.IndexOf(iid);
        }
    }
}
