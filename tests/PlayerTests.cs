using ETModel;
using Xunit;

namespace Tests
{
    public class PlayerTests
    {
        [Fact]
        public void OfflineRoleIsLoadedFromRedisAndSavedBack()
        {
            TestEnv.Gate();
            PlayerComponent players = PlayerComponent.Instance;
            var role = new Role { Id = IdGenerater.GenerateId() };
            role.Bag.Items[1201] = 7;
            role.DrawInfo.BoxRandomRecord.SetInt("9", 3);
            TestEnv.Run(players.Save(role));

            Assert.Null(players.Get(role.Id));
            Player player = TestEnv.Run(players.GetOrLoad(role.Id));
            Assert.Equal(7, player.Role.GetItemNum(1201));
            Assert.Equal(3, player.Role.DrawInfo.BoxRandomRecord.QueryInt("9"));
            Assert.Same(player, players.Get(role.Id));
            Assert.Same(player, TestEnv.Run(players.GetOrLoad(role.Id)));

            player.Role.Bag.Items[1201] = 2;
            TestEnv.Run(players.Unload(role.Id));
            Assert.Null(players.Get(role.Id));
            Assert.Equal(2, TestEnv.Run(players.GetOrLoad(role.Id)).Role.GetItemNum(1201));
            Assert.Null(TestEnv.Run(players.GetOrLoad(IdGenerater.GenerateId())));
        }
    }
}
