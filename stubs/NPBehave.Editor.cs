// Stand-in for the inspector attributes of the NPBehave behaviour-tree editor (a Unity editor
// extension): on a server they only mark fields, and nothing reads them.
using System;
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
}
