// Stand-in for the JsonFx copy bundled in Unity packages (stubs/JsonFx, namespace
// Pathfinding.Serialization.JsonFx): JsonReader.Deserialize<T> and JsonWriter.Serialize hand on
// to Newtonsoft.Json, set up to act as JsonFx does: public fields and properties, unknown members
// ignored, enums written by name, members replaced (not appended to), date-like strings kept as
// strings, and values in object-typed slots given as plain .NET values - objects as
// Dictionary<string, object>, arrays as typed arrays (object[] when mixed), whole numbers as int
// (long when too big), other numbers as double.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return default(T);
            return JsonConvert.DeserializeObject<T>(value, JsonFxSettings.settings);
        }
    }

    public class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, JsonFxSettings.settings);
        }
    }

    static class JsonFxSettings
    {
        internal static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter> { new StringEnumConverter(), new PlainObjectConverter() },
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            Formatting = Formatting.None,
        };
    }

    /// <summary>Reads a JSON value into an object-typed slot as a plain .NET value.</summary>
    sealed class PlainObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return objectType == typeof(object); }
        public override bool CanWrite { get { return false; } }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return plain(JToken.Load(reader));
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

        static object plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)token).Properties()) dict[p.Name] = plain(p.Value);
                    return dict;
                case JTokenType.Array:
                    object[] items = token.Select(plain).ToArray();
                    Type[] types = items.Where(i => i != null).Select(i => i.GetType()).Distinct().ToArray();
                    if (types.Length != 1 || (types[0].IsValueType && items.Contains(null))) return items;
                    Array typed = Array.CreateInstance(types[0], items.Length);
                    Array.Copy(items, typed, items.Length);
                    return typed;
                case JTokenType.Integer:
                    object n = ((JValue)token).Value;
                    if (n is long l && l >= int.MinValue && l <= int.MaxValue) return (int)l;
                    return n;
                case JTokenType.Float: return token.Value<double>();
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return ((JValue)token).Value;
            }
        }
    }
}
