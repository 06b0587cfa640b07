using ETModel;

namespace ETHotfix
{
    public static class LoginComponentSystem
    {
        /// <summary>
        /// Ends the role's session (its client is shown the prompt when it asks next) and drops the
        /// role from memory, saved, unless an action on it runs.
        /// </summary>
        public static async ETTask Kickout(this LoginComponent self, long actorId, string prompt)
        {
            Player player = SingleComponent<PlayerComponent>.Instance.Get(actorId);
            if (player == null)
            {
                return;
            }
            PlayerSession session = SingleComponent<PlayerSessionComponent>.Instance.Remove(player);
            if (session != null)
            {
                self.Kicked[session.Token] = prompt ?? "";
                Log.Info($"{player.Guid} kicked out: {prompt}");
            }
            await SingleComponent<PlayerComponent>.Instance.Recycle(player, true);
        }

        /// <summary>
        /// Moves the role to a new account: the role's account is renamed, its password kept.
        /// </summary>
        public static async ETTask<DData> CMD_ACCOUNT_TRANSFER(this LoginComponent self, Role role, DData args)
        {
            string account = args.QueryString("account");
            if (string.IsNullOrEmpty(account))
            {
                return ResponseUtil.CommonError(CodeDef.Data_Error);
            }
            string error = await RoleSystem.MoveAccount(role.Guid, account);
            return error == null ? new DData("account", account) : ResponseUtil.CommonError(error);
        }
    }
}
