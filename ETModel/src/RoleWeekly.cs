namespace ETModel
{
    /// <summary>
    /// The role's week on the game clock.
    /// </summary>
    public class RoleWeekly
    {
        /// <summary>
        /// The start of the current week.
        /// </summary>
        public long Week => DateMgr.Game.GetWeekStartTime();
    }
}
