using System;
using System.Collections.Generic;
using System.Linq;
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
            if (s_Handlers == null)
            {
                s_Handlers = new Dictionary<string, MethodInfo>();
                foreach (Type type in typeof(ZoneMessageSystem).Assembly.GetTypes().Where(t => t.IsAbstract && t.IsSealed))
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    {
                        if ((method.Name.StartsWith("MSG_CS2G_") || method.Name.StartsWith("CMD_CS2G_")) && method.GetParameters().Length > 0)
                        {
                            s_Handlers[method.Name] = method;
                        }
                    }
                }
            }
            return s_Handlers.TryGetValue(name ?? "", out MethodInfo handler) ? handler : null;
        }

        /// <summary>
        /// Runs the message's handler and gives its reply (empty for a message without one), or
        /// an error reply for an unknown or failing message.
        /// </summary>
        public static async ETTask<DData> Run(string name, DData args)
        {
            MethodInfo handler = GetHandler(name);
            if (handler == null)
            {
                Log.Error($"zone message {name}: no handler");
                return ResponseUtil.CommonError(CodeDef.Command_Unknown);
            }
            ParameterInfo[] parameters = handler.GetParameters();
            object self = parameters[0].ParameterType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null);
            if (self == null)
            {
                return ResponseUtil.CommonError(CodeDef.Command_Unavailable);
            }
            string me = args.QueryString("me");
            Role role = me == null ? null : SingleComponent<PlayerComponent>.Instance.Get(me.UID())?.Role;
            var values = new object[parameters.Length];
            values[0] = self;
            for (int i = 1; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                values[i] = type == typeof(Role) ? role
                    : type == typeof(string) ? me
                    : type == typeof(DData) ? args
                    : parameters[i].HasDefaultValue ? parameters[i].DefaultValue
                    : null;
            }
            try
            {
                switch (handler.Invoke(null, values))
                {
                    case ETTask<DData> task:
                        return await task ?? new DData();
                    case ETTask task:
                        await task;
                        return new DData();
                    case DData reply:
                        return reply;
                    default:
                        return new DData();
                }
            }
            catch (Exception e)
            {
                Log.Error($"zone message {name}: {(e as TargetInvocationException)?.InnerException ?? e}");
                return ResponseUtil.CommonError(CodeDef.Server_Error);
            }
        }
    }
}
