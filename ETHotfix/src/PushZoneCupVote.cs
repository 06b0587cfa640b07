/*
 * Push handler that credits a role with the pushed num of vote coin, used when
 * CMD_CS2G_ZONECUP_VOTE gets no role.
 */
using ETModel;

namespace ETHotfix
{
    public class PushZoneCupVote : IPushHandler
    {
        public override string Name => nameof(PushZoneCupVote);

        public override async ETTask Run(Role role, DData args)
        {
            int num = args.QueryInt("num");

            // 本服发放
            role.AddZoneCupVoteCoin(num, "巅峰王者");

            await ETTask.CompletedTask;
        }
    }
}
