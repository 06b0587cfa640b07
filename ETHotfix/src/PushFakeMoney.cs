using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Money the GM charges to a role without a payment (AddFakeMoney), pushed to the role's home
    /// server: it adds to the role's fake money.
    /// </summary>
    public class PushFakeMoney : IPushHandler
    {
        public override string Name => nameof(PushFakeMoney);

        public override async ETTask Run(Role role, DData args)
        {
            int num = args.QueryInt("num");
            role.Profile.FakeMoney += num;
            Log.Info($"{role.Guid} fake money +{num} = {role.Profile.FakeMoney}");
            await ETTask.CompletedTask;
        }
    }
}
