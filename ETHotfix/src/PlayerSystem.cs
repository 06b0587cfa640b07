using System;
using ETModel;

namespace ETHotfix
{
    public static class PlayerSystem
    {
        /// <summary>
        /// Runs the action on the player's role in the player's queue, then saves the role, so a
        /// change made to a role that is not logged in lasts.
        /// </summary>
        public static ETTask Run(Player player, Action<Role> action, string name)
        {
            return Run(player, role =>
            {
                action(role);
                return ETTask.CompletedTask;
            }, name);
        }

        public static async ETTask Run(Player player, Func<Role, ETTask> action, string name)
        {
            await player.ExecuteAction(action, name);
            await SingleComponent<PlayerComponent>.Instance.Save(player.Role);
        }
    }
}
