/*
 * Loads each skill behaviour tree file as parsed JSON at awake and builds a live NPBehave node
 * graph from a tree id on demand. Load keeps the raw JObject per id, and CreateTree rebuilds the
 * nodes from it on every call, so no node object is shared between callers. Sequence nodes are
 * assembled by hand from their children. Every other node is deserialized into the NPImpactData
 * subclass named by its "Node" field, through one shared serializer whose resolver and converter
 * handle SerializedFieldList fields and Fix64 numbers. The awake system runs Load once, and
 * calling Load again replaces all trees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ETModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ETHotfix
{
    /// <summary>
    /// The skills' behaviour trees, one file each in Config/Behaviour (the file name is the tree's
    /// id): {"Root": node}, where a node is {"Node": class name, its fields...} and a Sequence has
    /// "Children". Each release builds its own copy of the tree.
    /// </summary>
    public class BehaviourComponent : SingleComponent<BehaviourComponent>
    {
        private static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new Fix64Converter() },
            ContractResolver = new NodeContractResolver(),
        });

        private readonly Dictionary<string, JObject> trees = new Dictionary<string, JObject>();

        public IReadOnlyCollection<string> TreeIds => this.trees.Keys;

        public void Load()
        {
            this.trees.Clear();
            // Files are sorted by ordinal name so the load order does not depend on the order the
            // file system lists them in.
            foreach (string file in Directory.GetFiles(Path.Combine(ConfigHelper.ConfigRoot, "Behaviour"), "*.txt").OrderBy(f => f, StringComparer.Ordinal))
            {
                this.trees.Add(Path.GetFileNameWithoutExtension(file), JObject.Parse(File.ReadAllText(file)));
            }
        }

        /// <summary>
        /// The skill whose config runs the tree.
        /// </summary>
        public UnitSkillConfig ExportSkillConfig(string behaveId)
        {
            return UnitSkillConfigCategory.Instance.Values.FirstOrDefault(c => c.Behave == behaveId);
        }

        public NPBehave.Node CreateTree(string behaveId)
        {
            // A null id looks up the empty string, so it ends in the same not-found exception
            // instead of a null-key error from the dictionary.
            if (!this.trees.TryGetValue(behaveId ?? "", out JObject tree))
            {
                throw new ArgumentException($"behaviour tree {behaveId} not found");
            }
            return CreateNode((JObject)tree["Root"]);
        }

        private static NPBehave.Node CreateNode(JObject json)
        {
            string name = (string)json["Node"];
            if (name == nameof(NPBehave.Sequence))
            {
                var sequence = new NPBehave.Sequence();
                // A Sequence without "Children" becomes an empty sequence.
                foreach (JToken child in (JArray)json["Children"] ?? new JArray())
                {
                    sequence.Children.Add(CreateNode((JObject)child));
                }
                return sequence;
            }
            // The name is looked up in NPImpactData's own assembly and namespace, so "Node": "Foo"
            // resolves to that namespace plus ".Foo"; types elsewhere cannot be named.
            Type type = typeof(NPImpactData).Assembly.GetType(typeof(NPImpactData).Namespace + "." + name);
            // The assignability check keeps any other type in that namespace from being built from
            // a tree file.
            if (type == null || !typeof(NPImpactData).IsAssignableFrom(type))
            {
                throw new ArgumentException($"unknown behaviour node {name}");
            }
            return (NPBehave.Node)json.ToObject(type, s_Serializer);
        }

        /// <summary>
        /// Reads a node's list fields as the objects they are ({"List": [...]}), not as arrays.
        /// </summary>
        private class NodeContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override Newtonsoft.Json.Serialization.JsonContract CreateContract(Type objectType)
            {
                // Walking the base types gives subclasses of a SerializedFieldList<T> the object
                // contract too.
                for (Type type = objectType; type != null; type = type.BaseType)
                {
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(NPBehave.SerializedFieldList<>))
                    {
                        return this.CreateObjectContract(objectType);
                    }
                }
                return base.CreateContract(objectType);
            }
        }

        /// <summary>
        /// A fixed-point number written as a plain number.
        /// </summary>
        private class Fix64Converter : JsonConverter<Fix64>
        {
            public override Fix64 ReadJson(JsonReader reader, Type objectType, Fix64 existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                // The value passes through single precision first, so a number such as 0.1 is
                // rounded to a float before it becomes a Fix64.
                return Fix64.New(Convert.ToSingle(reader.Value));
            }

            public override void WriteJson(JsonWriter writer, Fix64 value, JsonSerializer serializer)
            {
                writer.WriteValue(value.flt_value);
            }
        }
    }

    [ObjectSystem]
    public class BehaviourComponentAwakeSystem : AwakeSystem<BehaviourComponent>
    {
        public override void Awake(BehaviourComponent self)
        {
            self.Load();
        }
    }
}
