/*
 * Describes the total-draw rewards of a wish theme and a category that finds one by theme and
 * exact draw count.
 */
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A reward of a wish theme for reaching Times draws in all.
    /// </summary>
    public class WishDrawTimesConfig : IConfig
    {
        public int Theme { get; protected set; }
        public int Times { get; protected set; }
    }

    [Config]
    public class WishDrawTimesConfigCategory : ACategory<WishDrawTimesConfig>
    {
        public static WishDrawTimesConfigCategory Instance;

        public WishDrawTimesConfig GetConfig(int themeId, int times)
        {
            // Only an exact Times match counts. With rows at 10 and 20 draws, asking for 15
            // returns null rather than the nearest row.
            return dict.Values.FirstOrDefault(c => c.Theme == themeId && c.Times == times);
        }

        public override System.Type ConfigType => typeof(WishDrawTimesConfig);
        public override string ConfigFile => "Theme/WishDrawTimesConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
