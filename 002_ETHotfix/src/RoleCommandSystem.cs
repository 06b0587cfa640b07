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
            if (s_Handlers == null)
            {
                s_Handlers = new Dictionary<string, MethodInfo>();
                foreach (Type type in typeof(RoleCommandSystem).Assembly.GetTypes().Where(t => t.IsAbstract && t.IsSealed))
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    {
                        // CMD_CS2G_ handlers answer the cross-server zone (ZoneMessageSystem), not clients.
                        if (method.Name.StartsWith("CMD_") && !method.Name.StartsWith("CMD_CS2G_") && method.GetParameters().Length > 0)
                        {
                            s_Handlers[method.Name.Substring(4)] = method;
                        }
                    }
                }
            }
            return s_Handlers.TryGetValue(name ?? "", out MethodInfo handler) ? handler : null;
        }

        /// <summary>
        /// Runs the command for the role and gives the handler's reply, or an error reply for an
        /// unknown, blocked or failing command.
        /// </summary>
        public static async ETTask<DData> Run(Role role, string name, DData args)
        {
            int id = CommandConfigCategory.Instance.GetId(name ?? "");
            if (SingleComponent<CommandComponent>.Instance?.IsDisabled((ushort)id) == true)
            {
                return ResponseUtil.CommonError(CodeDef.Command_Disabled);
            }
            MethodInfo handler = GetHandler(name);
            if (handler == null)
            {
                return ResponseUtil.CommonError(CodeDef.Command_Unknown);
            }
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
                Type type = parameters[i].ParameterType;
                values[i] = type == typeof(Role) ? role
                    : type == typeof(DData) ? args ?? new DData()
                    : parameters[i].HasDefaultValue ? parameters[i].DefaultValue
                    : null;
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
                Log.Error($"command {name} of {role?.Guid}: {(e as TargetInvocationException)?.InnerException ?? e}");
                return ResponseUtil.CommonError(CodeDef.Server_Error);
            }
        }
    }
}
