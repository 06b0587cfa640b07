using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The odds of a race draw (row 1 for the ordinary races, 2 for light/dark): the bands of a
    /// roll in their order, and the guard.
    /// </summary>
    public class DrawRacePropConfig : IConfig
    {
        public int GuardTimes { get; protected set; }
        public int DynamicTimes { get; protected set; }
        public int DimmingProp { get; protected set; }
        public int SSSOrangeHeroProp { get; protected set; }
        public int SSOrangeHeroProp { get; protected set; }
        public int OrangeHeroProp { get; protected set; }
        public int QualityItemProp { get; protected set; }
        public int OrangeChipProp { get; protected set; }
        public int OrangeChipCount { get; protected set; }
        public int PurpleHeroProp { get; protected set; }
        public int PurpleChipProp { get; protected set; }
        public int PurpleChipCount { get; protected set; }

        /// <summary>
        /// Weights of what the guard gives: 0 the hero, 1 the star-up material.
        /// </summary>
        public int[] GuardProp { get; protected set; }

        public DrawRacePropConfig()
        {
            m_HasBonus = false;
        }

        public int GetTotalProp()
        {
            return DimmingProp + SSSOrangeHeroProp + SSOrangeHeroProp + OrangeHeroProp + QualityItemProp + OrangeChipProp + PurpleHeroProp + PurpleChipProp;
        }
    }

    [Config]
    public class DrawRacePropConfigCategory : ACategory<DrawRacePropConfig>
    {
        public static DrawRacePropConfigCategory Instance;

        public override System.Type ConfigType => typeof(DrawRacePropConfig);
        public override string ConfigFile => "Draw/DrawRacePropConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
