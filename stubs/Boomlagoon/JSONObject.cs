// Replacement for Boomlagoon.JSON (JSONObject): written from the program's calls (the type is named; no member is
// called yet); holds a JSON object through Newtonsoft.Json (JObject).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
    public class JSONObject
    {
        readonly JObject values;

        public JSONObject() : this(new JObject()) { }
        JSONObject(JObject values) { this.values = values; }

        public static JSONObject Parse(string text)
        {
            try
            {
                using (var r = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    var o = JToken.ReadFrom(r) as JObject;
                    return o == null ? null : new JSONObject(o);
                }
            }
            catch (JsonException) { return null; }
        }

        public bool ContainsKey(string key) { return values[key] != null; }
        public string GetString(string key) { var v = values[key]; return v == null ? string.Empty : (string)v; }
        public double GetNumber(string key) { var v = values[key]; return v == null ? double.NaN : (double)v; }
        public bool GetBoolean(string key) { var v = values[key]; return v != null && (bool)v; }
        public JSONObject GetObject(string key) { var v = values[key] as JObject; return v == null ? null : new JSONObject(v); }

        public void Add(string key, string value) { values[key] = value; }
        public void Add(string key, double value) { values[key] = value; }
        public void Add(string key, bool value) { values[key] = value; }
        public void Add(string key, JSONObject value) { values[key] = value == null ? JValue.CreateNull() : (JToken)value.values; }
        public void Remove(string key) { values.Remove(key); }

        public override string ToString() { return values.ToString(Formatting.None); }
    }
}
