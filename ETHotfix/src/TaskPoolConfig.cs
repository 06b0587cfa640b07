using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A task of the task pool that activity tasks point at by TaskId.
    /// </summary>
    public class TaskPoolConfig : IConfig
    {
    }

    [Config]
    public class TaskPoolConfigCategory : ACategory<TaskPoolConfig>
    {
        public static TaskPoolConfigCategory Instance;

        public override System.Type ConfigType => typeof(TaskPoolConfig);
        public override string ConfigFile => "Task/TaskPoolConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
