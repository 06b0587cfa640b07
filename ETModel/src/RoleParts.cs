using System.Collections.Generic;
using Newtonsoft.Json;

namespace ETModel
{
    public class RoleProfile
    {
        public string Name;

        /// <summary>
        /// Where the client last logged in from: its IP, and its address (IP and port).
        /// </summary>
        public string Ip;
        public string Address;
        /// <summary>
        /// The diamonds the role holds (item Role.Diamond).
        /// </summary>
        public long Diamond;

        /// <summary>
        /// The money the GM charged to the role without a payment (fake money), in total.
        /// </summary>
        public long FakeMoney;

        /// <summary>
        /// The tutorials finished, by tutorial key.
        /// </summary>
        public HashSet<int> Tutorials = new HashSet<int>();

        /// <summary>
        /// Throne fetter levels by fetter id.
        /// </summary>
        public Dictionary<int, int> ThroneFetters = new Dictionary<int, int>();

        public bool GetTutorialFinish(int key)
        {
            return this.Tutorials.Contains(key);
        }

        public void SetTutorialFinish(int key, bool finished)
        {
            if (finished)
            {
                this.Tutorials.Add(key);
            }
            else
            {
                this.Tutorials.Remove(key);
            }
        }

        public int GetThroneFetterLevel(int id)
        {
            return this.ThroneFetters.TryGetValue(id, out int level) ? level : 0;
        }

        public void SetThroneFetterLevel(int id, int level)
        {
            this.ThroneFetters[id] = level;
        }
    }

    /// <summary>
    /// The role's castle: its instance id and the experience gathered toward the next level.
    /// </summary>
    public class RoleCastle
    {
        public long IID = IdGenerater.GenerateId();
        public long Exp;
    }

    public class RoleSerProfile
    {
        /// <summary>
        /// The device token pushes go to; empty when the client gave none.
        /// </summary>
        public string FirebaseToken;
    }

    public class DrawInfo
    {
        /// <summary>
        /// Box prizes on cooldown: record id to the opens left before it can come again.
        /// </summary>
        public DData BoxRandomRecord = new DData();

        /// <summary>
        /// Draws since the diamond prize last came; at DiamondGuardTimes the next draw gives it.
        /// </summary>
        public int DiamondTotalTimes;

        public const int DiamondGuardTimes = 200;

        public void AddDiamondTotalTimes()
        {
            this.DiamondTotalTimes++;
        }

        public bool CheckDiamondGuard()
        {
            return this.DiamondTotalTimes >= DiamondGuardTimes;
        }

        public void ResetDiamondGuardTimes()
        {
            this.DiamondTotalTimes = 0;
        }
    }

    /// <summary>
    /// Items held: item id to count.
    /// </summary>
    public class Bag
    {
        public Dictionary<int, long> Items = new Dictionary<int, long>();
    }

    /// <summary>
    /// The heroes a role holds, and how many it may hold. Heroes has each one's unit config id,
    /// Units the units themselves in the same order; a hero put straight into Heroes gets its
    /// unit (level 1) when the units are next read.
    /// </summary>
    public class UnitContainer
    {
        public List<int> Heroes = new List<int>();
        public List<UnitEns> Units = new List<UnitEns>();
        public int HeroBagLimit = 200;

        public int GetHeroCount()
        {
            return this.Heroes.Count;
        }

        [JsonIgnore]
        public List<UnitEns> Values
        {
            get
            {
                for (int i = this.Units.Count; i < this.Heroes.Count; i++)
                {
                    this.Units.Add(new UnitEns { IID = IdGenerater.GenerateId(), UnitId = this.Heroes[i] });
                }
                return this.Units;
            }
        }

        public UnitEns Add(int unitId, int quality)
        {
            var unit = new UnitEns { IID = IdGenerater.GenerateId(), UnitId = unitId, Quality = quality };
            this.Values.Add(unit);
            this.Heroes.Add(unitId);
            return unit;
        }

        public UnitEns Get(long iid)
        {
            return this.Values.Find(u => u.IID == iid);
        }

        public bool Remove(long iid)
        {
            int index = this.Values.FindIndex(u => u.IID == iid);
            if (index < 0)
            {
                return false;
            }
            this.Units.RemoveAt(index);
            this.Heroes.RemoveAt(index);
            return true;
        }
    }

    /// <summary>
    /// The teams the role has set, by team id (a TeamType, or a theme's team config id).
    /// </summary>
    public class RoleTeams : Dictionary<int, RoleTeam>
    {
        /// <summary>
        /// The id of the main (PVE) team.
        /// </summary>
        public const int Pve = 1;

        public void Drop(int id)
        {
            this.Remove(id);
        }

        /// <summary>
        /// Sets the team to a copy of the PVE team: always when forced, else only when the role
        /// has no team of the id.
        /// </summary>
        public void CopyFromPve(int id, bool force)
        {
            if (this.TryGetValue(Pve, out RoleTeam pve) && (force || !this.ContainsKey(id)))
            {
                this[id] = new RoleTeam { Heroes = new List<int>(pve.Heroes) };
            }
        }
    }

    /// <summary>
    /// Thrones, one per throne config id.
    /// </summary>
    public class ThroneContainer : EnsContainer<ThroneEns>
    {
        public ThroneEns Get(int classId)
        {
            return this.Find(t => t.ClassId == classId);
        }

        public bool Contains(int classId)
        {
            return this.Get(classId) != null;
        }

        /// <summary>
        /// The throne that injects into the given one.
        /// </summary>
        public ThroneEns GetInjectThrone(int classId)
        {
            return this.Find(t => t.Inject == classId);
        }
    }

    public class DroneContainer : EnsContainer<DroneEns>
    {
    }
}
