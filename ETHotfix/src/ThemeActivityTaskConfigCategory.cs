using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The activity tasks of the themed activities, grouped by Group.
    /// </summary>
    [Config]
    public class ThemeActivityTaskConfigCategory : ActivityTaskConfigCategory
    {
        public static ThemeActivityTaskConfigCategory Instance;

        public override System.Type ConfigType => typeof(ActivityTaskConfig);
        public override string ConfigFile => "Theme/ActivityTaskConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
