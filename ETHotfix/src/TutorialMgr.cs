using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A tutorial: its key (Id) and the name the client and the GM console know it by.
    /// </summary>
    public class TutorialConfig : IConfig
    {
        public string Name { get; protected set; }

        public TutorialConfig()
        {
            m_HasBonus = false;
        }
    }

    /// <summary>
    /// The tutorials, by key and by name.
    /// </summary>
    [Config]
    public class TutorialMgr : ACategory<TutorialConfig>
    {
        public static TutorialMgr Instance;

        private readonly Dictionary<string, int> m_Keys = new Dictionary<string, int>();

        /// <summary>
        /// The key of the tutorial of the name, 0 when there is none.
        /// </summary>
        public int GetTypeKey(string name)
        {
            return m_Keys.TryGetValue(name, out int key) ? key : 0;
        }

        public override string ConfigFile => "TutorialConfig";

        public override void EndInit()
        {
            base.EndInit();
            m_Keys.Clear();
            foreach (TutorialConfig config in Values)
            {
                m_Keys[config.Name] = config.Id;
            }
            Instance = this;
        }
    }
}
