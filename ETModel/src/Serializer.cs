/*
 * Wraps Newtonsoft.Json for the game's data through one shared JsonTextSerializer held in
 * Serializer.JsonText. Writing goes straight to JsonConvert. Reading into DData or object, or
 * reading DData elements of an array, parses a JToken tree and turns it into plain values with
 * FromToken. Every other target type uses Newtonsoft's own binding.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ETModel
{
    public static class Serializer
    {
        public static readonly JsonTextSerializer JsonText = new JsonTextSerializer();
    }

    /// <summary>
    /// JSON text of the game's data. Objects read back as DData, arrays as object[], whole numbers
    /// as long.
    /// </summary>
    public sealed class JsonTextSerializer
    {
        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public string Serialize(object value, bool indented)
        {
            return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
        }

        public T Deserialize<T>(string json)
        {
            // A root that is not an object still reaches the cast. With T as DData, the JSON
            // "[1,2]" gives an object[] and the cast throws InvalidCastException, while "null"
            // gives null.
            if (typeof(T) == typeof(DData) || typeof(T) == typeof(object))
            {
                return (T)FromToken(JToken.Parse(json));
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Reads a JSON array; bad JSON throws.
        /// </summary>
        public T[] ToArray<T>(string json)
        {
            var array = JArray.Parse(json);
            // With T as DData, an element that is not a JSON object makes the cast throw.
            return array.Select(token => typeof(T) == typeof(DData) ? (T)FromToken(token) : token.ToObject<T>()).ToArray();
        }

        public static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var data = new DData();
                    foreach (KeyValuePair<string, JToken> pair in (JObject)token)
                    {
                        data[pair.Key] = FromToken(pair.Value);
                    }
                    return data;
                case JTokenType.Array:
                    return token.Select(FromToken).ToArray();
                case JTokenType.Integer:
                    // Every whole number comes back boxed as long, even 5, so a caller must unbox
                    // it as long and not as int.
                    return token.Value<long>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    // Floats, strings, booleans and the other plain kinds return whatever value
                    // the JValue holds.
                    return ((JValue)token).Value;
            }
        }
    }
}
