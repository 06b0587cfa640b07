namespace ETModel
{
    /// <summary>
    /// The Manager's commands to the servers of the dists it manages (the cluster's dists, which
    /// this process plays).
    /// </summary>
    public class AdminServerComponent : SingleComponent<AdminServerComponent>
    {
    }
}
