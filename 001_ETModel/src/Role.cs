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

        /// <summary>
        /// The role's themes (activities) by their ThemesConfig id.
        /// </summary>
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        public Dictionary<int, Theme> Themes = new Dictionary<int, Theme>();

        /// <summary>
        /// The teams the role has set, by team id (a TeamType, or a theme's team config id).
        /// </summary>
        public Dictionary<int, RoleTeam> Teams = new Dictionary<int, RoleTeam>();

        public RoleFigure Figure = new RoleFigure();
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

        public string Guid => this.Id.UID();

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

        public long GetItemNum(int itemId)
        {
            return this.Bag.Items.TryGetValue(itemId, out long num) ? num : 0;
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

        public void LogError(string message)
        {
            Log.Error($"[{this.Guid}] {message}");
        }
    }
}
