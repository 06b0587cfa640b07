using System;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The web admin backend (its stand-in) through WebAdminApi.
    /// </summary>
    public class WebAdminTests
    {
        [Fact]
        public void TheBackendAnswersFromWhatItWasSent()
        {
            TestEnv.Init();
            int port = TestEnv.FreePort();
            using var service = new Stubs.WebAdminService(port);
            service.Start();
            App.Config.WebAdmin = $"http://127.0.0.1:{port}";
            string role = Guid.NewGuid().ToString("N");

            Assert.True(AdminResult.IsSuccess(TestEnv.Run(WebAdminApi.Call("SetRoleName", new DData("role", role, "name", "Ann", "dist", 1)))));
            Assert.Equal("Ann", TestEnv.Run(WebAdminApi.Call("GetRoleName", new DData("role", role, "dist", 1))).QueryString("data"));
            Assert.Equal(role, TestEnv.Run(WebAdminApi.Call("GetRoleGuid", new DData("role", "Ann", "dist", 1))).QueryString("data"));
            Assert.Equal(Stubs.WebAdminService.NotFound, TestEnv.Run(WebAdminApi.Call("GetRoleName", new DData("role", "nobody", "dist", 1))).QueryInt("code"));

            var mail = WebAdminApi.CreateMail("t", "c").SetAttach(BonusInfos.ToBonus(new[] { 1002, 5 })).Export();
            mail.Set("role", role);
            Assert.True(AdminResult.IsSuccess(TestEnv.Run(WebAdminApi.Call("SendMailRoleAttach", mail))));
            DData file = TestEnv.Run(WebAdminApi.Call("GetRoleFile", new DData("role", role, "dist", 1))).QueryData("data");
            Assert.Equal(5, file.QueryDataArray("mails")[0].QueryDataArray("attach")[0].QueryInt("num"));

            long id = TestEnv.Run(WebAdminApi.Call("AddHornTask", new DData("begin", 0, "interval", 60, "limit", 2, "content", "x", "list", null))).QueryData("data").QueryLong("id");
            Assert.Equal("x", TestEnv.Run(WebAdminApi.Call("DelHornTask", new DData("id", id))).QueryData("data").QueryString("content"));
            Assert.Equal(Stubs.WebAdminService.NotFound, TestEnv.Run(WebAdminApi.Call("DelHornTask", new DData("id", id))).QueryInt("code"));
            Assert.Contains("unknown action", TestEnv.Run(WebAdminApi.Invoke("NoSuchAction", new DData())));
        }
    }
}
