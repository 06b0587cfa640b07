using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// One hero a role holds: its unit config id, its growth, its power, what it wears (hero
    /// equips by slot, emblems in slots 0 and 1) and the throne it sits on.
    /// </summary>
    public class UnitEns
    {
        public long IID;
        public int UnitId;
        public int Quality;
        public int Level = 1;
        public int Awaken;

        /// <summary>
        /// The unit's power, including what its throne adds (ThronePower).
        /// </summary>
        public long Power;

        /// <summary>
        /// The throne config id the unit sits on, 0 for none.
        /// </summary>
        public int Throne;
        public long ThronePower;

        public Dictionary<int, long> Equips = new Dictionary<int, long>();
        public long[] Emblems = new long[2];

        public void SetEquip(EquipType pos, long iid)
        {
            if (iid > 0)
            {
                this.Equips[(int)pos] = iid;
            }
            else
            {
                this.Equips.Remove((int)pos);
            }
        }

        public long GetEmblem(int slot)
        {
            return this.Emblems[slot];
        }

        public void SetEmblem(int slot, long iid)
        {
            this.Emblems[slot] = iid;
        }

        /// <summary>
        /// Takes the throne's share out of the power once the unit has left its throne.
        /// </summary>
        public void RefreshThrone()
        {
            if (this.Throne == 0 && this.ThronePower != 0)
            {
                this.Power -= this.ThronePower;
                this.ThronePower = 0;
            }
        }
    }
}
