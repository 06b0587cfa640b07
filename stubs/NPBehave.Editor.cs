// Stand-in for the inspector attributes of the NPBehave behaviour-tree editor (a Unity editor
// extension): on a server they only mark fields, and nothing reads them. SerializedFieldList is the
// list type that its serialised node data uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NPBehave
{
    /// <summary>
    /// The choices an inspector popup offers.
    /// </summary>
    public class PopupValues<T> : List<T>
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PopupAttribute : Attribute
    {
        public PopupAttribute(string member, bool inline = false)
        {
        }

        public PopupAttribute(int[] values, string[] labels)
        {
        }

        public PopupAttribute(string[] values, string[] labels)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NodeMenuLabelAttribute : Attribute
    {
        public NodeMenuLabelAttribute(string path)
        {
        }
    }

    public enum BoolTest
    {
        ShowIfTrue,
        ShowIfFalse,
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ConditionalAttribute : Attribute
    {
        public ConditionalAttribute(string valueSource, BoolTest test)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SharedValueReferenceAttribute : Attribute
    {
        public SharedValueReferenceAttribute(string label = null)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializeReferenceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReferenceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ChangeTriggerAttribute : Attribute
    {
        public ChangeTriggerAttribute(string methodName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public class CustomLabelAttribute : Attribute
    {
        public CustomLabelAttribute(string label)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializeFieldListAttribute : Attribute
    {
        public string EmptyLabel { get; set; }
        public string CustomLabel { get; set; }
    }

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
}
