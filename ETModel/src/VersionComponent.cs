namespace ETModel
{
    /// <summary>
    /// The client versions this server serves (Config/Version.txt), as the gate tells clients.
    /// </summary>
    public class VersionComponent : SingleComponent<VersionComponent>
    {
        public DData Config = new DData();
    }
}
