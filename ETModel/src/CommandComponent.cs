/*
 * Holds the blocked client command ids in one set: Disable adds, Restore removes, IsDisabled
 * checks.
 */
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The client commands that are blocked, by command id.
    /// </summary>
    public class CommandComponent : SingleComponent<CommandComponent>
    {
        private readonly HashSet<ushort> disabled = new HashSet<ushort>();

        public void Disable(ushort id)
        {
            // Disabling an id already blocked changes nothing.
            this.disabled.Add(id);
        }

        public void Restore(ushort id)
        {
            // Restoring an id that was never blocked does nothing.
            this.disabled.Remove(id);
        }

        public bool IsDisabled(ushort id)
        {
            return this.disabled.Contains(id);
        }
    }
}
