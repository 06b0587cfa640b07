/*
 * Stores game data as string keys mapped to boxed values and offers typed setters and readers over
 * them. Setters overwrite whatever the key held. The Query family returns a default for a missing
 * key and otherwise either checks the value's exact type or converts it with invariant culture.
 * Nested data may arrive as a DData or as any string-keyed dictionary, and ToData and Fill copy
 * the latter into a new DData. DDataReader is attached to the type so that Json.NET reads it the
 * same way Serializer.JsonText does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ETModel
{
    /// <summary>
    /// A key/value bag of the game's data; written as a flat JSON object.
    /// </summary>
    [JsonConverter(typeof(DDataReader))]
    public class DData : Dictionary<string, object>
    {
        public static readonly DData Empty = new DData();

        public DData()
        {
        }

        public DData(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Takes keys and values in turn: new DData("a", 1, "b", "x").
        /// </summary>
        public DData(params object[] keyValues) : base(keyValues.Length / 2)
        {
            // Pairs are read two at a time. A trailing key without a value is skipped, a repeated
            // key keeps its last value, and a key that is not a string throws
            // InvalidCastException. A single int argument such as new DData(4) picks the capacity
            // constructor instead.
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                this[(string)keyValues[i]] = keyValues[i + 1];
            }
        }

        /// <summary>
        /// Takes every entry of the other, over its own of the same key.
        /// </summary>
        public void Copy(DData other)
        {
            // This is a shallow copy: values that are objects or arrays stay shared with other.
            this.Fill(other);
        }

        public void Set(string key, object value)
        {
            this[key] = value;
        }

        public void SetInt(string key, int value)
        {
            this[key] = value;
        }

        public void SetLong(string key, long value)
        {
            this[key] = value;
        }

        public void SetBoolean(string key, bool value)
        {
            this[key] = value;
        }

        public void SetString(string key, string value)
        {
            this[key] = value;
        }

        public void SetData(string key, DData value)
        {
            this[key] = value;
        }

        public void SetFloat(string key, float value)
        {
            this[key] = value;
        }

        public void SetFix64(string key, Fix64 value)
        {
            this[key] = value;
        }

        public void AddInt(string key, int value = 1)
        {
            // A missing key counts as 0, so AddInt("n") on an empty bag stores 1. The stored value
            // becomes a boxed int even if it was a long before.
            this[key] = this.QueryInt(key) + value;
        }

        public void AddLong(string key, long value)
        {
            this[key] = this.QueryLong(key) + value;
        }

        /// <summary>
        /// The value as T, or T's default when it is missing or of another type.
        /// </summary>
        public T Query<T>(string key)
        {
            // Matches the exact boxed type without converting, so a stored long read as Query<int>
            // gives 0, whereas QueryInt would convert it.
            return this.Query(key) is T value ? value : default;
        }

        public float QueryFloat(string key, float def = 0)
        {
            object value = this.Query(key);
            // Any convertible value works, so a stored string "1.5" reads as 1.5 whatever the
            // machine's culture.
            return value == null ? def : Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        public Fix64 QueryFix64(string key)
        {
            object value = this.Query(key);
            // A stored Fix64 is returned as it is, and any other non-null value is handed to
            // IConfig.ToFix64.
            return value == null ? Fix64.zero : value is Fix64 fix ? fix : IConfig.ToFix64(value);
        }

        public Fix3 QueryFix3(string key)
        {
            return this.Query<Fix3>(key);
        }

        public object Query(string key)
        {
            return this.TryGetValue(key, out object value) ? value : null;
        }

        public int QueryInt(string key, int def = 0)
        {
            object value = this.Query(key);
            // Converts rather than casts, so a stored long or double is narrowed to int. A value
            // outside the int range makes Convert throw OverflowException.
            return value == null ? def : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public long QueryLong(string key, long def = 0)
        {
            object value = this.Query(key);
            return value == null ? def : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public bool QueryBoolean(string key, bool def = false)
        {
            object value = this.Query(key);
            return value == null ? def : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public string QueryString(string key, string def = null)
        {
            object value = this.Query(key);
            return value == null ? def : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An int array value (a JSON array of numbers); null when there is none.
        /// </summary>
        public int[] QueryIntArray(string key)
        {
            return this.QueryIntList(key)?.ToArray();
        }

        public List<int> QueryIntList(string key)
        {
            // Strings enumerate as chars and dictionaries as pairs, so both are refused, as are
            // missing keys, and all three yield null. Any other sequence is converted item by item
            // into a new list.
            if (!(this.Query(key) is IEnumerable items) || items is string || items is IDictionary)
            {
                return null;
            }
            var result = new List<int>();
            foreach (object item in items)
            {
                result.Add(Convert.ToInt32(item, CultureInfo.InvariantCulture));
            }
            return result;
        }

        /// <summary>
        /// Bytes kept as such, or as Base64 text (as JSON writes them); null when missing.
        /// </summary>
        public byte[] QueryByteArray(string key)
        {
            object value = this.Query(key);
            return value is string text ? Convert.FromBase64String(text) : value as byte[];
        }

        /// <summary>
        /// Reads a DData from its JSON text in UTF-8.
        /// </summary>
        public static DData FromBytes(byte[] bytes)
        {
            return Serializer.JsonText.Deserialize<DData>(System.Text.Encoding.UTF8.GetString(bytes));
        }

        public DData QueryData(string key)
        {
            return ToData(this.Query(key));
        }

        public DData[] QueryDataArray(string key)
        {
            object value = this.Query(key);
            // An existing DData[] is returned as the same array, not a copy.
            if (value is DData[] array)
            {
                return array;
            }
            // Other sequences are rebuilt element by element. Elements that are not dictionaries
            // become null entries, so the result keeps the original length.
            if (value is IEnumerable list && !(value is string) && !(value is IDictionary))
            {
                var result = new List<DData>();
                foreach (object item in list)
                {
                    result.Add(ToData(item));
                }
                return result.ToArray();
            }
            return null;
        }

        private static DData ToData(object value)
        {
            switch (value)
            {
                case DData data:
                    return data;
                case IDictionary<string, object> dict:
                    // Any other string-keyed dictionary is copied shallowly into a new DData sized
                    // to it.
                    return new DData(dict.Count).Fill(dict);
                default:
                    return null;
            }
        }

        private DData Fill(IDictionary<string, object> dict)
        {
            foreach (KeyValuePair<string, object> pair in dict)
            {
                this[pair.Key] = pair.Value;
            }
            return this;
        }

        public override string ToString()
        {
            return Serializer.JsonText.Serialize(this);
        }
    }

    /// <summary>
    /// Reads a DData held in other JSON data the way Serializer.JsonText reads one.
    /// </summary>
    public class DDataReader : JsonConverter
    {
        /// <summary>
        /// Because CanWrite is false, Json.NET writes a DData with its normal dictionary handling
        /// and never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(DData);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the whole JSON token at the reader's position first, so the reader has moved
            // past the DData's value before FromToken builds it.
            return JsonTextSerializer.FromToken(JToken.Load(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
