using System;
using NPBehave;

namespace ETHotfix
{
    [Serializable]
    public class FloatList : SerializedFieldList<float>
    {
    }

    [Serializable]
    public class IntList : SerializedFieldList<int>
    {
    }

    [Serializable]
    public class StringList : SerializedFieldList<string>
    {
    }

    [Serializable]
    public class SingleBuffDataList : SerializedFieldList<SingleBuffData>
    {
    }

    /// <summary>
    /// A buff that behaviour-tree data applies: Id is the buff's unique id (given by InitBuffId when
    /// the data leaves it 0), Time how long it lasts in seconds (0: the whole battle), Layer the
    /// stacks it adds.
    /// </summary>
    [Serializable]
    public class SingleBuffData
    {
        public long Id;
        public float Time;
        public int Layer = 1;
    }
}
