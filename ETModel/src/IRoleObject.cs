namespace ETModel
{
    /// <summary>
    /// A part of a role's data that reaches back to its role; the role sets Domain when it is made
    /// or loaded.
    /// </summary>
    public interface IRoleObject
    {
        Role Domain { get; set; }
    }
}
