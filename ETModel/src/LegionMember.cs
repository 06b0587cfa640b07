/*
 * Holds a legion member's Guid in a plain public field.
 */
namespace ETModel
{
    public class LegionMember
    {
        public string Guid;
    }
}
