using System;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Accounts: logins and registrations of one account run one after another, a new role's
    /// name is recorded, and a role moves to a new account.
    /// </summary>
    public class AccountTests
    {
        public AccountTests()
        {
            TestEnv.Gate();
        }

        [Fact]
        public void LoginsOfOneAccountWaitForEachOther()
        {
            string account = "lock" + Guid.NewGuid().ToString("N");
            var first = RoleSystem.Login(account, "pw");
            var second = RoleSystem.Login(account, "pw");
            var wrong = RoleSystem.Login(account, "bad");
            CoroutineLockQueue queue = CoroutineLockComponent.Instance.Get(CoroutineLockType.Login)[account.GetHashCode()];
            Assert.Equal($"Login({account})", queue.Peek().ToString());
            Assert.Equal(3, queue.ToArray().Length);

            (Player player, string error) = TestEnv.Run(first);
            Assert.Null(error);
            Assert.Same(player, TestEnv.Run(second).Item1);
            Assert.Equal(CodeDef.Account_Password_Error, TestEnv.Run(wrong).Item2);
            Assert.False(CoroutineLockComponent.Instance.Get(CoroutineLockType.Login).ContainsKey(account.GetHashCode()));
        }

        [Fact]
        public void RegistrationsOfOneAccountWaitForEachOtherAndNameTheNewRole()
        {
            string account = "reg" + Guid.NewGuid().ToString("N");
            int registered = GameWorld.I.Misc.TotalRegister;
            var first = RoleSystem.RegisterAccount(account, "pw", App.DistId, null);
            var second = RoleSystem.RegisterAccount(account, "pw", App.DistId, null);
            Assert.Null(TestEnv.Run(first));
            Assert.Equal(CodeDef.Account_Exists, TestEnv.Run(second));
            Assert.Equal(registered + 1, GameWorld.I.Misc.TotalRegister);

            string guid = TestEnv.Run(RoleSystem.GetAccount(account)).QueryString("guid");
            NameComponent names = SingleComponent<NameComponent>.Instance;
            Assert.Equal("指挥官" + guid, TestEnv.Run(names.GetNameByGuid(guid)));
            Assert.Equal(guid, TestEnv.Run(names.GetGuidByName("指挥官" + guid)));
            Assert.Contains(guid, TestEnv.Run(names.GetAllRoleGuids()));

            string other = TestEnv.Run(RoleSystem.RegisterAccount(account + "x", "pw"));
            Assert.Equal("指挥官" + other, TestEnv.Run(names.GetNameByGuid(other)));
            Assert.Null(TestEnv.Run(RoleSystem.RegisterAccount(account, "pw")));
        }

        [Fact]
        public void TransferMovesTheRoleToANewAccountWithItsPassword()
        {
            string session = TestEnv.Login();
            string guid = TestEnv.RoleOf(session).Guid;
            string taken = "taken" + Guid.NewGuid().ToString("N");
            TestEnv.Run(RoleSystem.RegisterAccount(taken, "pw"));
            Assert.Equal(CodeDef.Account_Exists, TestEnv.Cmd(session, "ACCOUNT_TRANSFER", new DData("account", taken)).QueryString("err"));

            string account = "moved" + Guid.NewGuid().ToString("N");
            Assert.Equal(account, TestEnv.Cmd(session, "ACCOUNT_TRANSFER", new DData("account", account)).QueryString("account"));
            DData login = TestEnv.Post("/login", new DData("account", account, "password", "pw"));
            Assert.Equal(guid, login.QueryString("guid"));
            Assert.Equal(CodeDef.Account_Password_Error, TestEnv.Post("/login", new DData("account", account, "password", "pw2")).QueryString("err"));
        }
    }
}
