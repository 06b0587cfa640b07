using System.IO;
using System.Reflection;
using System.Text;
using ETModel;
using Newtonsoft.Json;

namespace ETHotfix
{
    /// <summary>
    /// Role export and import: every part of a role as one JSON file, under the log root (Role/)
    /// or in the object storage ("Cos", role/&lt;guid&gt;.json). An import replaces every part of
    /// the target role; a logged-in target is kicked out first.
    /// </summary>
    public static class PlayerComponentSystem
    {
        private static string CosKey(string guid) => $"role/{guid}.json";

        private static Stubs.CosStorage Cos => new Stubs.CosStorage(App.Config.Cos);

        public static async ETTask<string> ExportRole(this PlayerComponent self, string guid)
        {
            Player player = await self.GetOrLoad(guid.UID());
            if (player == null)
            {
                return "Can't find player of " + guid;
            }
            string file = App.Options.GetRoleFile($"{guid}_{DateMgr.Game.NowFormat}");
            await File.WriteAllTextAsync(file, JsonConvert.SerializeObject(player.Role, Formatting.Indented, PlayerComponent.PartSettings));
            player.RecycleIfInactive(false);
            return $"Success export role({guid}) data to {file}";
        }

        public static async ETTask<string> ExportRoleCos(this PlayerComponent self, string guid)
        {
            Player player = await self.GetOrLoad(guid.UID());
            if (player == null)
            {
                return "Can't find player of " + guid;
            }
            Cos.Put(CosKey(guid), Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(player.Role, PlayerComponent.PartSettings)));
            player.RecycleIfInactive(false);
            return $"Success export role({guid}) data to cos {CosKey(guid)}";
        }

        /// <summary>
        /// Imports a file that ExportRole wrote: its path, or its name under Role/ without .json.
        /// </summary>
        public static async ETTask<string> ImportRole(this PlayerComponent self, string guid, string fileName)
        {
            string file = File.Exists(fileName) ? fileName : App.Options.GetRoleFile(fileName);
            if (!File.Exists(file))
            {
                return "Can't find file " + fileName;
            }
            return await Import(self, guid, await File.ReadAllTextAsync(file), null, fileName);
        }

        /// <summary>
        /// Imports the role of fromGuid that ExportRoleCos sent to the object storage; a logged-in
        /// target is shown the prompt.
        /// </summary>
        public static async ETTask<string> ImportRoleCos(this PlayerComponent self, string guid, string fromGuid, string prompt)
        {
            byte[] data = Cos.Get(CosKey(fromGuid));
            if (data == null)
            {
                return $"Can't find {CosKey(fromGuid)} in cos";
            }
            return await Import(self, guid, Encoding.UTF8.GetString(data), prompt, CosKey(fromGuid));
        }

        private static async ETTask<string> Import(PlayerComponent self, string guid, string json, string prompt, string from)
        {
            Role source = JsonConvert.DeserializeObject<Role>(json, PlayerComponent.PartSettings);
            Player online = self.Get(guid.UID());
            if (online != null && online.IsConnected)
            {
                await SingleComponent<LoginComponent>.Instance.Kickout(online.ActorId, prompt);
            }
            Player player = await self.GetOrLoad(guid.UID());
            if (player == null)
            {
                return "Can't find player of " + guid;
            }
            await player.ExecuteAction(role =>
            {
                foreach (FieldInfo part in Role.Parts)
                {
                    part.SetValue(role, part.GetValue(source));
                }
            }, nameof(Import));
            await SingleComponent<NameComponent>.Instance.SetRoleName(guid, player.Role.Profile.Name);
            await self.Save(player.Role);
            player.RecycleIfInactive(false);
            return $"Success import role({guid}) data from {from}";
        }

        /// <summary>
        /// The team document of a role's team with the role's dist, the role loaded when it is not
        /// in memory; null when there is no such role.
        /// </summary>
        public static async ETTask<DData> GetPlayerTeam(this PlayerComponent self, long actorId, TeamType teamType)
        {
            Player player = await self.GetOrLoad(actorId);
            if (player == null)
            {
                return null;
            }
            DData team = player.GetTeamDb(teamType);
            team.SetInt(DK.Role.Dist, player.Role.Figure.DistId);
            return team;
        }
    }
}
