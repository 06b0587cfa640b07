/*
 * Looks up push handlers by name. The first Get scans every assembly registered with EventSystem,
 * creates each non-abstract IPushHandler subclass, and caches it under its Name. Later calls only
 * read that cache, so assemblies added after the first call are not seen.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ETModel
{
    /// <summary>
    /// Work that another server pushes to a role's home server (PlayerComponent.Push); found by
    /// its Name among the loaded assemblies.
    /// </summary>
    public abstract class IPushHandler
    {
        private static Dictionary<string, IPushHandler> s_Handlers;

        public abstract string Name { get; }

        public abstract ETTask Run(Role role, DData args);

        public static IPushHandler Get(string name)
        {
            if (s_Handlers == null)
            {
                s_Handlers = new Dictionary<string, IPushHandler>();
                foreach (Assembly assembly in EventSystem.Instance.Assemblies)
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        if (!type.IsAbstract && typeof(IPushHandler).IsAssignableFrom(type))
                        {
                            var handler = (IPushHandler)Activator.CreateInstance(type);
                            // A later handler with the same Name replaces an earlier one; Get
                            // returns null for an unknown name.
                            s_Handlers[handler.Name] = handler;
                        }
                    }
                }
            }
            return s_Handlers.TryGetValue(name, out IPushHandler found) ? found : null;
        }
    }
}
