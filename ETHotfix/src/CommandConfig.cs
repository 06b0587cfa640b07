using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A client command: its id (what a block names) and its name (what the client sends, the
    /// handler's name without CMD_).
    /// </summary>
    public class CommandConfig : IConfig
    {
        public string Name { get; protected set; }

        public CommandConfig()
        {
            m_HasBonus = false;
        }
    }

    [Config]
    public class CommandConfigCategory : ACategory<CommandConfig>
    {
        public static CommandConfigCategory Instance;

        private readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public override string ConfigFile => "CommandConfig";

        public int GetId(string name)
        {
            return this.ids.TryGetValue(name, out int id) ? id : 0;
        }

        public override void EndInit()
        {
            base.EndInit();
            this.ids.Clear();
            foreach (CommandConfig config in this.Values)
            {
                this.ids[config.Name] = config.Id;
            }
            Instance = this;
        }
    }
}
