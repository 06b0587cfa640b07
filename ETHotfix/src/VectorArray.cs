using System;

namespace ETHotfix
{
    /// <summary>
    /// A list of points set in a node's data.
    /// </summary>
    [Serializable]
    public class VectorArray : NPBehave.SerializedFieldList<SharedFix3>
    {
    }
}
