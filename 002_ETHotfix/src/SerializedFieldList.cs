using System;
using System.Collections;
using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// A list field of behaviour-tree data, serialised as its List.
    /// </summary>
    [Serializable]
    public class SerializedFieldList<T> : IEnumerable<T>
    {
        public List<T> List = new List<T>();

        public int Count => this.List.Count;

        public T this[int index] => this.List[index];

        public int IndexOf(T item) => this.List.IndexOf(item);

        public IEnumerator<T> GetEnumerator() => this.List.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.List.GetEnumerator();
    }

    [Serializable]
    public class FloatList : SerializedFieldList<float>
    {
    }

    [Serializable]
    public class SingleBuffDataList : SerializedFieldList<SingleBuffData>
    {
    }

    /// <summary>
    /// A buff that behaviour-tree data applies.
    /// </summary>
    [Serializable]
    public class SingleBuffData
    {
    }
}
