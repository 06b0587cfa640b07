using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// Routes a client's command to its handler: the static CMD_&lt;NAME&gt; method of a system class
    /// whose first parameter is its component (this XxxComponent self). The component's instance,
    /// the session's role and the command's arguments fill the parameters by type; a parameter
    /// with a default keeps it. A command that the CommandComponent blocks is refused.
    /// </summary>
    public static class RoleCommandSystem
    {
        private static Dictionary<string, MethodInfo> s_Handlers;

        public static string GetName(this CommandComponent self, ushort id)
        {
            return CommandConfigCategory.Instance.Get(id)?.Name ?? id.ToString();
        }

        private static MethodInfo GetHandler(string name)
        {
            // CMD_CS2G_ handlers answer the cross-server zone (ZoneMessageSystem), not clients.
            s_Handlers ??= FindHandlers(n => n.StartsWith("CMD_") && !n.StartsWith("CMD_CS2G_") ? n.Substring(4) : null);
            return s_Handlers.TryGetValue(name ?? "", out MethodInfo handler) ? handler : null;
        }

        /// <summary>
        /// The public static methods of the system classes that take a parameter, by the key that
        /// their name gives (null leaves a method out).
        /// </summary>
        internal static Dictionary<string, MethodInfo> FindHandlers(Func<string, string> key)
        {
            var handlers = new Dictionary<string, MethodInfo>();
            foreach (Type type in typeof(RoleCommandSystem).Assembly.GetTypes().Where(t => t.IsAbstract && t.IsSealed))
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    string name = key(method.Name);
                    if (name != null && method.GetParameters().Length > 0)
                    {
                        handlers[name] = method;
                    }
                }
            }
            return handlers;
        }

        /// <summary>
        /// Runs the command for the role and gives the handler's reply, or an error reply for an
        /// unknown, blocked or failing command.
        /// </summary>
        public static ETTask<DData> Run(Role role, string name, DData args)
        {
            int id = CommandConfigCategory.Instance.GetId(name ?? "");
            if (SingleComponent<CommandComponent>.Instance?.IsDisabled((ushort)id) == true)
            {
                return ETTask<DData>.FromResult(ResponseUtil.CommonError(CodeDef.Command_Disabled));
            }
            MethodInfo handler = GetHandler(name);
            if (handler == null)
            {
                return ETTask<DData>.FromResult(ResponseUtil.CommonError(CodeDef.Command_Unknown));
            }
            return Invoke(handler, p => p.ParameterType == typeof(Role) ? role
                : p.ParameterType == typeof(DData) ? args ?? new DData()
                : p.HasDefaultValue ? p.DefaultValue
                : null, $"command {name} of {role?.Guid}");
        }

        /// <summary>
        /// Calls the handler with its component's instance and the other parameters as fill gives
        /// them, awaits it and gives its reply (empty when it has none), or an error reply when
        /// the component is not there or the handler throws.
        /// </summary>
        internal static async ETTask<DData> Invoke(MethodInfo handler, Func<ParameterInfo, object> fill, string what)
        {
            ParameterInfo[] parameters = handler.GetParameters();
            object self = parameters[0].ParameterType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null);
            if (self == null)
            {
                return ResponseUtil.CommonError(CodeDef.Command_Unavailable);
            }
            var values = new object[parameters.Length];
            values[0] = self;
            for (int i = 1; i < parameters.Length; i++)
            {
                values[i] = fill(parameters[i]);
            }
            try
            {
                object result = handler.Invoke(null, values);
                switch (result)
                {
                    case ETTask<DData> task:
                        return await task ?? new DData();
                    case ETTask task:
                        await task;
                        return new DData();
                    default:
                        return result as DData ?? new DData();
                }
            }
            catch (Exception e)
            {
                Log.Error($"{what}: {(e as TargetInvocationException)?.InnerException ?? e}");
                return ResponseUtil.CommonError(CodeDef.Server_Error);
            }
        }
    }
}
