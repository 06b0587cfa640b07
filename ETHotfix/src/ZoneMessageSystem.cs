using System;
using System.Collections.Generic;
using System.Reflection;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Routes the cross-server zone's messages to their handlers: the static MSG_CS2G_&lt;NAME&gt;
    /// and CMD_CS2G_&lt;NAME&gt; methods of the system classes, found by name. The component's
    /// instance, the role the message names ("me", when it is in this server's memory, else
    /// null), that guid and the message's data fill the parameters by type.
    /// </summary>
    public static class ZoneMessageSystem
    {
        private static Dictionary<string, MethodInfo> s_Handlers;

        private static MethodInfo GetHandler(string name)
        {
            s_Handlers ??= RoleCommandSystem.FindHandlers(n => n.StartsWith("MSG_CS2G_") || n.StartsWith("CMD_CS2G_") ? n : null);
            return s_Handlers.TryGetValue(name ?? "", out MethodInfo handler) ? handler : null;
        }

        /// <summary>
        /// Runs the message's handler and gives its reply (empty for a message without one), or
        /// an error reply for an unknown or failing message.
        /// </summary>
        public static ETTask<DData> Run(string name, DData args)
        {
            MethodInfo handler = GetHandler(name);
            if (handler == null)
            {
                Log.Error($"zone message {name}: no handler");
                return ETTask<DData>.FromResult(ResponseUtil.CommonError(CodeDef.Command_Unknown));
            }
            string me = args.QueryString("me");
            Role role = me == null ? null : SingleComponent<PlayerComponent>.Instance.Get(me.UID())?.Role;
            return RoleCommandSystem.Invoke(handler, p => p.ParameterType == typeof(Role) ? role
                : p.ParameterType == typeof(string) ? me
                : p.ParameterType == typeof(DData) ? args
                : p.HasDefaultValue ? p.DefaultValue
                : null, $"zone message {name}");
        }
    }
}
