// Replacement for MinimalJson (JsonValue, JsonObject, JsonArray): the files import the namespace and call no member yet;
// the three central types parse and write JSON through Newtonsoft.Json (JToken).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MinimalJson
{
    public class JsonValue
    {
        internal readonly JToken token;
        internal JsonValue(JToken token) { this.token = token ?? JValue.CreateNull(); }

        public static JsonValue Parse(string text)
        {
            using (var r = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return Wrap(JToken.ReadFrom(r));
        }

        internal static JsonValue Wrap(JToken t)
        {
            if (t is JObject) return new JsonObject((JObject)t);
            if (t is JArray) return new JsonArray((JArray)t);
            return new JsonValue(t);
        }

        public static JsonValue ValueOf(string value) { return new JsonValue(value == null ? JValue.CreateNull() : new JValue(value)); }
        public static JsonValue ValueOf(long value) { return new JsonValue(new JValue(value)); }
        public static JsonValue ValueOf(double value) { return new JsonValue(new JValue(value)); }
        public static JsonValue ValueOf(bool value) { return new JsonValue(new JValue(value)); }

        public bool IsObject() { return token.Type == JTokenType.Object; }
        public bool IsArray() { return token.Type == JTokenType.Array; }
        public bool IsString() { return token.Type == JTokenType.String; }
        public bool IsNumber() { return token.Type == JTokenType.Integer || token.Type == JTokenType.Float; }
        public bool IsBoolean() { return token.Type == JTokenType.Boolean; }
        public bool IsNull() { return token.Type == JTokenType.Null; }

        public JsonObject AsObject() { return (JsonObject)this; }
        public JsonArray AsArray() { return (JsonArray)this; }
        public string AsString() { return token.Value<string>(); }
        public int AsInt() { return token.Value<int>(); }
        public long AsLong() { return token.Value<long>(); }
        public float AsFloat() { return token.Value<float>(); }
        public double AsDouble() { return token.Value<double>(); }
        public bool AsBoolean() { return token.Value<bool>(); }

        public override string ToString() { return token.ToString(Formatting.None); }
    }

    public class JsonObject : JsonValue
    {
        JObject Obj { get { return (JObject)token; } }
        public JsonObject() : base(new JObject()) { }
        internal JsonObject(JObject o) : base(o) { }

        public JsonObject Add(string name, JsonValue value) { Obj.Add(name, value != null ? value.token : JValue.CreateNull()); return this; }
        public JsonObject Add(string name, string value) { return Add(name, ValueOf(value)); }
        public JsonObject Add(string name, long value) { return Add(name, ValueOf(value)); }
        public JsonObject Add(string name, double value) { return Add(name, ValueOf(value)); }
        public JsonObject Add(string name, bool value) { return Add(name, ValueOf(value)); }
        public JsonObject Set(string name, JsonValue value) { Obj[name] = value != null ? value.token : JValue.CreateNull(); return this; }
        public JsonObject Remove(string name) { Obj.Remove(name); return this; }
        public JsonValue Get(string name) { JToken t; return Obj.TryGetValue(name, out t) ? Wrap(t) : null; }
        public List<string> Names() { return Obj.Properties().Select(p => p.Name).ToList(); }
        public int Size() { return Obj.Count; }
        public bool IsEmpty() { return Obj.Count == 0; }
    }

    public class JsonArray : JsonValue
    {
        JArray Arr { get { return (JArray)token; } }
        public JsonArray() : base(new JArray()) { }
        internal JsonArray(JArray a) : base(a) { }

        public JsonArray Add(JsonValue value) { Arr.Add(value != null ? value.token : JValue.CreateNull()); return this; }
        public JsonArray Add(string value) { return Add(ValueOf(value)); }
        public JsonArray Add(long value) { return Add(ValueOf(value)); }
        public JsonArray Add(double value) { return Add(ValueOf(value)); }
        public JsonArray Add(bool value) { return Add(ValueOf(value)); }
        public JsonValue Get(int index) { return Wrap(Arr[index]); }
        public int Size() { return Arr.Count; }
        public bool IsEmpty() { return Arr.Count == 0; }
        public List<JsonValue> Values() { return Arr.Select(Wrap).ToList(); }
    }
}
