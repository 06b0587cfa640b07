using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The gate's requests. POST /login {"account", "password"} logs in (registering a new
    /// account) and answers {"session", "guid", "name"}; POST /cmd {"session", "cmd", "args"} runs
    /// the command for the session's role, answers the handler's reply (with "extra", the changes
    /// the client is to refresh since the last reply: {"type", "id"} each), and saves the role; POST
    /// /push {"session"} answers {"push"}, the messages pushed to the client since it last asked.
    /// A kicked-out session is answered {"err": Session_Kicked, "prompt"} once.
    /// </summary>
    public static class GateComponentSystem
    {
        public static void Start(this GateComponent self, int port)
        {
            self.Handler = Handle;
            self.Listen(port);
        }

        public static async ETTask<string> Handle(string path, string body, string address = null)
        {
            DData request;
            try
            {
                request = Serializer.JsonText.Deserialize<DData>(body) ?? new DData();
            }
            catch (Newtonsoft.Json.JsonException)
            {
                request = new DData();
            }
            DData reply = path switch
            {
                "/login" => await Login(request, address),
                "/cmd" => await Command(request),
                "/push" => Push(request),
                _ => ResponseUtil.CommonError(CodeDef.Command_Unknown),
            };
            return Serializer.JsonText.Serialize(reply);
        }

        private static async ETTask<DData> Login(DData request, string address)
        {
            (Player player, string error) = await RoleSystem.Login(request.QueryString("account"), request.QueryString("password"));
            if (error != null)
            {
                return ResponseUtil.CommonError(error);
            }
            player.Role.Profile.Address = address;
            player.Role.Profile.Ip = address?.Substring(0, address.LastIndexOf(':'));
            PlayerSession session = SingleComponent<PlayerSessionComponent>.Instance.Create(player);
            await SingleComponent<PlayerComponent>.Instance.Save(player.Role);
            return new DData("session", session.Token, "guid", player.Guid, "name", player.Name);
        }

        private static async ETTask<DData> Command(DData request)
        {
            PlayerSession session = SingleComponent<PlayerSessionComponent>.Instance.Get(request.QueryString("session"));
            if (session == null)
            {
                return Ended(request);
            }
            Role role = session.Player.Role;
            DData reply = await RoleCommandSystem.Run(role, request.QueryString("cmd"), request.QueryData("args"));
            if (role.ExtraMessages.Count > 0)
            {
                reply.Set("extra", role.ExtraMessages.ConvertAll(m => new DData("type", m.Type, "id", m.Id)).ToArray());
                role.ExtraMessages.Clear();
            }
            await SingleComponent<PlayerComponent>.Instance.Save(role);
            return reply;
        }

        private static DData Push(DData request)
        {
            PlayerSession session = SingleComponent<PlayerSessionComponent>.Instance.Get(request.QueryString("session"));
            if (session == null)
            {
                return Ended(request);
            }
            DData reply = new DData("push", session.Messages.ToArray());
            session.Messages.Clear();
            return reply;
        }

        private static DData Ended(DData request)
        {
            LoginComponent login = SingleComponent<LoginComponent>.Instance;
            string token = request.QueryString("session") ?? "";
            if (login.Kicked.Remove(token, out string prompt))
            {
                return new DData(ResponseUtil.ErrKey, CodeDef.Session_Kicked, "prompt", prompt);
            }
            return ResponseUtil.CommonError(CodeDef.Session_Invalid);
        }
    }
}
