using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// A player's character and its data. Each public part is stored in Redis under its own key,
    /// RedisConst.GenerateKey(Guid, part name).
    /// </summary>
    public class Role
    {
        [JsonIgnore]
        public long Id;

        [JsonIgnore]
        public Player Player;

        public RoleProfile Profile = new RoleProfile();
        public DrawInfo DrawInfo = new DrawInfo();
        public Bag Bag = new Bag();
        public UnitContainer UnitContainer = new UnitContainer();
        public RoleFigure Figure = new RoleFigure();
        public RoleCastle Castle = new RoleCastle();

        /// <summary>
        /// What the server keeps of the role and never sends to its client.
        /// </summary>
        public RoleSerProfile SerProfile = new RoleSerProfile();

        public EnsContainer<EmblemEns> Emblems = new EnsContainer<EmblemEns>();

        /// <summary>
        /// Equips worn by the role's heroes; Equips are those in the bag.
        /// </summary>
        public EnsContainer<HeroEquipEns> HeroEquips = new EnsContainer<HeroEquipEns>();
        public EnsContainer<EquipEns> Equips = new EnsContainer<EquipEns>();
        public ThroneContainer Thrones = new ThroneContainer();
        public DroneContainer DroneContainer = new DroneContainer();
        public EngramForgeInfo EngramForgeInfo = new EngramForgeInfo();
        public MazeInfo MazeInfo = new MazeInfo();

        /// <summary>
        /// The role's activities (shops and the like) by activity id.
        /// </summary>
        public Dictionary<int, Activity> Activities = new Dictionary<int, Activity>();

        /// <summary>
        /// The role's themes (activities) by their ThemesConfig id.
        /// </summary>
        public Dictionary<int, Theme> Themes = new Dictionary<int, Theme>();

        /// <summary>
        /// The teams the role has set, by team id (a TeamType, or a theme's team config id).
        /// </summary>
        public RoleTeams Teams = new RoleTeams();

        /// <summary>
        /// What the role did today; it starts anew each day.
        /// </summary>
        public RoleDaily Daily = new RoleDaily();

        /// <summary>
        /// Lasting records: record kind to (key to value), e.g. 1507 a hero's grade by its unit id.
        /// </summary>
        public Dictionary<int, Dictionary<int, int>> Records = new Dictionary<int, Dictionary<int, int>>();

        /// <summary>
        /// The shapes (forms) the role has unlocked.
        /// </summary>
        public HashSet<int> ShapeContainer = new HashSet<int>();

        public RoleLegion Legion = new RoleLegion();
        public RoleFriends Friends = new RoleFriends();
        public RoleTask Task = new RoleTask();
        public CastlePeakInfo CastlePeakInfo = new CastlePeakInfo();
        public ZoneCupInfo ZoneCup = new ZoneCupInfo();
        public ZoneDanInfo ZoneDanInfo = new ZoneDanInfo();

        [JsonIgnore]
        public RoleWeekly Weekly = new RoleWeekly();

        /// <summary>
        /// Rewards given since the last reply, for the reply to show (not stored).
        /// </summary>
        [JsonIgnore]
        public List<BonusInfo> PendingBonus = new List<BonusInfo>();

        /// <summary>
        /// What changed since the last reply (a message type and the id of what it names), for
        /// the client to refresh (not stored).
        /// </summary>
        [JsonIgnore]
        public List<(int Type, long Id)> ExtraMessages = new List<(int Type, long Id)>();

        private CultivateData cultivateData;

        /// <summary>
        /// The totals the role's cultivation (drones, throne fetters) gives, worked out from its
        /// data.
        /// </summary>
        public CultivateData CultivateData => this.cultivateData ??= new CultivateData(this);

        public string Guid => this.Id.UID();

        public int DistId => this.Figure.DistId;

        public int Level => this.Figure.Level;

        public int Icon => this.Figure.Icon;

        public Role()
        {
            this.BindParts();
        }

        /// <summary>
        /// Points the parts that reach back to their role (IRoleObject) at this role; done again
        /// when parts are loaded.
        /// </summary>
        public void BindParts()
        {
            foreach (FieldInfo part in Parts)
            {
                if (part.GetValue(this) is IRoleObject roleObject)
                {
                    roleObject.Domain = this;
                }
            }
        }

        public RoleTeam GetTeam(int id)
        {
            return this.Teams.TryGetValue(id, out RoleTeam team) ? team : null;
        }

        public long ActorId => this.Id;

        public string Name => this.Profile.Name;

        public Theme GetTheme(int id)
        {
            return this.Themes.TryGetValue(id, out Theme theme) ? theme : null;
        }

        /// <summary>
        /// The theme when it is of type T, else null.
        /// </summary>
        public T GetTheme<T>(int id) where T : Theme
        {
            return this.GetTheme(id) as T;
        }

        /// <summary>
        /// The parts that are stored.
        /// </summary>
        public static readonly FieldInfo[] Parts = System.Array.FindAll(typeof(Role).GetFields(BindingFlags.Public | BindingFlags.Instance),
            f => f.GetCustomAttribute<JsonIgnoreAttribute>() == null);

        /// <summary>
        /// The item id of diamonds, which the profile keeps instead of the bag.
        /// </summary>
        public const int Diamond = 1002;

        public int GetItemNum(int itemId)
        {
            long num = itemId == Diamond ? this.Profile.Diamond : this.Bag.Items.TryGetValue(itemId, out long n) ? n : 0;
            return (int)System.Math.Min(num, int.MaxValue);
        }

        /// <summary>
        /// Sets how many of the item the role holds; none drops it from the bag.
        /// </summary>
        public void SetItemNum(int itemId, long num)
        {
            if (itemId == Diamond)
            {
                this.Profile.Diamond = num;
            }
            else if (num > 0)
            {
                this.Bag.Items[itemId] = num;
            }
            else
            {
                this.Bag.Items.Remove(itemId);
            }
        }

        public UnitEns GetUnit(long iid)
        {
            return this.UnitContainer.Get(iid);
        }

        /// <summary>
        /// The instance ids of the role's units of the class; null when it has none.
        /// </summary>
        public List<long> GetUnitList(int unitId)
        {
            List<long> list = this.UnitContainer.Values.FindAll(u => u.UnitId == unitId).ConvertAll(u => u.IID);
            return list.Count > 0 ? list : null;
        }

        public void AddExtraMessage(int type, long id)
        {
            if (!this.ExtraMessages.Contains((type, id)))
            {
                this.ExtraMessages.Add((type, id));
            }
        }

        /// <summary>
        /// The role's activity of the id, made when it has none yet.
        /// </summary>
        public T GetActivity<T>(int id) where T : Activity, new()
        {
            if (!(this.Activities.TryGetValue(id, out Activity activity) && activity is T result))
            {
                result = new T { Id = id };
                this.Activities[id] = result;
            }
            return result;
        }

        public int GetHeroBagLimit()
        {
            return this.UnitContainer.HeroBagLimit;
        }

        /// <summary>
        /// The bag slots in use, one for each kind of item held.
        /// </summary>
        public int GetUsedSpace()
        {
            return this.Bag.Items.Count;
        }

        public int GetRecord(int kind, int key)
        {
            return this.Records.TryGetValue(kind, out Dictionary<int, int> records) && records.TryGetValue(key, out int value) ? value : 0;
        }

        public void LogError(string message)
        {
            Log.Error($"[{this.Guid}] {message}");
        }
    }
}
