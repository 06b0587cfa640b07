using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The quality weights of a draw type from Times draws on: Weights is [Green, Blue, Purple,
    /// Orange, then Orange of each ExDrawType from SS]; CommonProps weighs the kind of a guaranteed
    /// orange by ExDrawType.
    /// </summary>
    public class DrawPropConfig : IConfig
    {
        public int DrawType { get; protected set; }
        public int Times { get; protected set; }
        public int[] Weights { get; protected set; }
        public int[] CommonProps { get; protected set; }

        public DrawPropConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class DrawPropConfigCategory : ACategory<DrawPropConfig>
    {
        public static DrawPropConfigCategory Instance;

        /// <summary>
        /// The weights of the type's row with the highest Times not above index.
        /// </summary>
        public int[] GetWeights(int drawType, int index)
        {
            return dict.Values.Where(c => c.DrawType == drawType && c.Times <= index).OrderBy(c => c.Times).Last().Weights;
        }

        public int[] GetCommonProps(int drawType)
        {
            return dict.Values.Where(c => c.DrawType == drawType).OrderBy(c => c.Times).First().CommonProps;
        }

        public override System.Type ConfigType => typeof(DrawPropConfig);
        public override string ConfigFile => "Draw/DrawPropConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
