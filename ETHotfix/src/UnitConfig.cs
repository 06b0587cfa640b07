namespace ETHotfix
{
    /// <summary>
    /// A unit (hero, summon, ...). Orange units have a kind (ExDrawType) that decides which draw
    /// gives them.
    /// </summary>
    public class UnitConfig : ETModel.IConfig
    {
        public string Name { get; protected set; }
        public int Quality { get; protected set; }
        public UnitRace UnitRace { get; protected set; }
        public UnitType UnitType { get; protected set; }
        public bool IsHero { get; protected set; }
        public bool IsSummon { get; protected set; }
        public bool Disable { get; protected set; }
        public bool IsLimitDraw { get; protected set; }
        public ExDrawType ExDrawType { get; protected set; }

        // Battle stats at level 1: health, attack, reach, seconds between plain attacks (AtkType
        // 0 has none), speed, and the skills it brings.
        public int Hp { get; protected set; }
        public Fix64 Atk { get; protected set; }
        public Fix64 AtkRange { get; protected set; }
        public Fix64 AtkSpeed { get; protected set; }
        public Fix64 MoveSpeed { get; protected set; }
        public int AtkType { get; protected set; }
        public int[] Skills { get; protected set; }
        public UnitSite UnitSite { get; protected set; }
        public bool IsCharger { get; protected set; }

        public UnitConfig()
        {
            m_HasBonus = false;
        }

        public ExDrawType GetUnitExDrawType()
        {
            return ExDrawType;
        }

        /// <summary>
        /// All matches every kind.
        /// </summary>
        public bool IsMatchExDrawType(ExDrawType exDrawType)
        {
            return exDrawType == ExDrawType.All || exDrawType == ExDrawType;
        }
    }

    [ETModel.Config]
    public class UnitConfigCategory : ETModel.ACategory<UnitConfig>
    {
        public static UnitConfigCategory Instance;

        public UnitRace GetUnitRace(int id)
        {
            return Get(id)?.UnitRace ?? UnitRace.None;
        }

        /// <summary>
        /// Whether the unit can't be had: unknown or switched off.
        /// </summary>
        public bool IsUnitDisable(int id, ETModel.Player player)
        {
            UnitConfig config = Get(id);
            return config == null || config.Disable;
        }

        public override System.Type ConfigType => typeof(UnitConfig);
        public override string ConfigFile => "UnitConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
