using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The role's run of the maze (the astrology play): its seed, the floor reached, the nodes
    /// passed on it and when it was last made.
    /// </summary>
    public class MazeInfo
    {
        public long Seed;
        public int Floor = 1;
        public List<int> Passed = new List<int>();
        public long RefreshTime;

        /// <summary>
        /// Starts the player's maze again: a new seed, the first floor, nothing passed.
        /// </summary>
        public async ETTask RefreshData(Player player)
        {
            this.Seed = RandomX.I.Next();
            this.Floor = 1;
            this.Passed.Clear();
            this.RefreshTime = DateMgr.Game.Now;
            player.AddExtraMessage((int)ExtraMessageType.Maze, 0);
            await ETTask.CompletedTask;
        }
    }
}
