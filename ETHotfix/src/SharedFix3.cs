using System;

namespace ETHotfix
{
    /// <summary>
    /// A point set in a node's data.
    /// </summary>
    [Serializable]
    public class SharedFix3
    {
        public Fix3 Value;
    }
}
