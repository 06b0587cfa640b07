using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The loaded config tables, by row type.
    /// </summary>
    public class ConfigComponent : SingleComponent<ConfigComponent>
    {
        public Dictionary<Type, ACategory> AllConfigs = new Dictionary<Type, ACategory>();

        public ACategory GetCategory(Type type)
        {
            return this.AllConfigs.TryGetValue(type, out ACategory category) ? category : null;
        }
    }
}
