using System;
using ETModel;

namespace ETHotfix
{
    public static class PlayerSystem
    {
        /// <summary>
        /// Runs the action on the player's role in the player's queue.
        /// </summary>
        public static ETTask Run(Player player, Action<Role> action, string name)
        {
            return player.ExecuteAction(action, name);
        }

        public static ETTask Run(Player player, Func<Role, ETTask> action, string name)
        {
            return player.ExecuteAction(action, name);
        }
    }
}
