namespace ETModel
{
    /// <summary>
    /// A role's record of an activity (Role.Activities), by its activity id.
    /// </summary>
    public class Activity
    {
        public int Id;
    }
}
