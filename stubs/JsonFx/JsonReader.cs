// Replacement for JsonFx.Json (JsonReader): written from the program's calls; hands on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    /// <summary>Reads JSON into typed objects (members by [JsonName] or name; enums from names or numbers;
    /// untyped values as Dictionary&lt;string, object&gt;, object[], int/long/double, string, bool).</summary>
    public class JsonReader
    {
        readonly string input;

        /// <summary>
        /// The text is only stored, and no instance method reads it; JsonFx's JsonReader parses the
        /// text given to its constructor when Deserialize() is called on the instance.
        /// </summary>
        public JsonReader(string input) { this.input = input; }

        public static object Deserialize(string value) { return JsonFxContract.Read(value, typeof(object)); }
        public static T Deserialize<T>(string value) { return (T)JsonFxContract.Read(value, typeof(T)); }

        /// <summary>Turns a value read untyped (dictionaries, arrays, numbers) into the given type.</summary>
        public static T CoerceType<T>(object value) { return (T)CoerceType(typeof(T), value); }

        public static object CoerceType(Type type, object value)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var token = JToken.FromObject(value, JsonFxContract.WriteSerializer);
            return token.ToObject(type, JsonFxContract.ReadSerializer);
        }
    }

    /// <summary>JsonFx's rules as Newtonsoft.Json settings (shared by JsonReader and JsonWriter).</summary>
    static class JsonFxContract
    {
        public static readonly JsonSerializer ReadSerializer = JsonSerializer.Create(Settings(false));
        public static readonly JsonSerializer WriteSerializer = JsonSerializer.Create(Settings(true));

        static JsonSerializerSettings Settings(bool writing)
        {
            var s = new JsonSerializerSettings
            {
                ContractResolver = new Resolver(),
                DateParseHandling = DateParseHandling.None,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                // JsonFx left a member at its default where the JSON held null for a value type.
                Error = (sender, e) => { if (e.ErrorContext.Error.Message.StartsWith("Error converting value {null}")) e.ErrorContext.Handled = true; },
            };
            s.Converters.Add(new UntypedConverter());
            // StringEnumConverter takes enum names from EnumMember, not from [JsonName], so enum
            // members carrying [JsonName] are written under their C# names here, and text holding
            // those JSON names does not read back into them; JsonFx used the [JsonName] both ways.
            if (writing) s.Converters.Add(new StringEnumConverter());
            return s;
        }

        public static object Read(string json, Type type)
        {
            if (json == null) throw new ArgumentNullException("json");
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return ReadSerializer.Deserialize(reader, type);
        }

        /// <summary>Public fields and read/write properties; [JsonName] renames.</summary>
        class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var flags = BindingFlags.Public | BindingFlags.Instance;
                var members = new List<MemberInfo>();
                foreach (var p in objectType.GetProperties(flags))
                    if (p.CanRead && (p.CanWrite || IsAnonymous(objectType)) && p.GetIndexParameters().Length == 0
                        && p.GetGetMethod() != null && !members.Any(m => m.Name == p.Name)) members.Add(p);
                foreach (var f in objectType.GetFields(flags)) members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var prop = base.CreateProperty(member, memberSerialization);
                var name = member.GetCustomAttribute<JsonNameAttribute>(true);
                if (name != null && !string.IsNullOrEmpty(name.Name)) prop.PropertyName = name.Name;
                var pi = member as PropertyInfo;
                if (pi != null) prop.Writable = pi.CanWrite;
                prop.Readable = true;
                prop.Ignored = false;
                return prop;
            }

            static bool IsAnonymous(Type t) { return t.Name.Contains("AnonymousType"); }
        }

        /// <summary>Values read into object-typed places: as JsonFx gave them.</summary>
        class UntypedConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return objectType == typeof(object); }
            public override bool CanWrite { get { return false; } }
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return Plain(JToken.Load(reader));
            }

            static object Plain(JToken t)
            {
                switch (t.Type)
                {
                    case JTokenType.Object:
                        var d = new Dictionary<string, object>();
                        foreach (var p in (JObject)t) d[p.Key] = Plain(p.Value);
                        return d;
                    case JTokenType.Array: return ((JArray)t).Select(Plain).ToArray();
                    case JTokenType.Integer:
                        var v = ((JValue)t).Value;
                        if (v is System.Numerics.BigInteger) return (double)(System.Numerics.BigInteger)v;
                        var l = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                        return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    case JTokenType.Float: return Convert.ToDouble(((JValue)t).Value, CultureInfo.InvariantCulture);
                    case JTokenType.Null:
                    case JTokenType.Undefined: return null;
                    case JTokenType.Date: return ((JValue)t).Value;
                    default: return ((JValue)t).Value;
                }
            }
        }
    }
}
