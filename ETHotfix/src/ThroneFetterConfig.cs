/*
 * Describes a throne fetter row and its category. A row reads its "Group" ids into a HashSet the
 * first time Group is accessed, so later membership checks are quick.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A throne fetter: the thrones of its group level it up together.
    /// </summary>
    public class ThroneFetterConfig : IConfig
    {
        private HashSet<int> m_Group;

        /// <summary>
        /// The set is built on the first read and cached, so every later read returns the same set,
        /// and duplicate ids in the field collapse into one.
        /// </summary>
        public HashSet<int> Group => m_Group ??= new HashSet<int>(QueryIntArrayS("Group"));

        public ThroneFetterConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class ThroneFetterConfigCategory : ACategory<ThroneFetterConfig>
    {
        public static ThroneFetterConfigCategory Instance;

        public override string ConfigFile => "ThroneFetterConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
