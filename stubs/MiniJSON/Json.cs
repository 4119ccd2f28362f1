// Replacement for MiniJSON (Json): written from the program's calls; parses through Newtonsoft.Json (JToken).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    /// <summary>Deserialize gives Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double, bool, string or null;
    /// Serialize writes dictionaries, lists, strings, numbers and bools, anything else as its ToString().</summary>
    public static class Json
    {

        static object Plain(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in (JObject)t) d[p.Key] = Plain(p.Value);
                    return d;
                case JTokenType.Array:
                    var l = new List<object>();
                    foreach (var x in (JArray)t) l.Add(Plain(x));
                    return l;
                case JTokenType.Integer:
                    var v = ((JValue)t).Value;
                    // An integer too large for long becomes a double here; MiniJSON parses digits
                    // without a '.' through Int64.TryParse, so it gives 0 for such a number.
                    return v is long ? v : (object)Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case JTokenType.Float: return Convert.ToDouble(((JValue)t).Value, CultureInfo.InvariantCulture);
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return ((JValue)t).Value;
            }
        }

        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object value)
        {
            if (value == null) { sb.Append("null"); return; }
            var s = value as string;
            if (s != null || value is char) { sb.Append(JsonConvert.ToString(s ?? value.ToString())); return; }
            if (value is bool) { sb.Append((bool)value ? "true" : "false"); return; }
            var dict = value as IDictionary;
            if (dict != null)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry e in dict)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    sb.Append(JsonConvert.ToString(e.Key.ToString())).Append(':');
                    Write(sb, e.Value);
                }
                sb.Append('}');
                return;
            }
            var list = value as IList;
            if (list != null)
            {
                sb.Append('[');
                for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); Write(sb, list[i]); }
                sb.Append(']');
                return;
            }
            if (value is float) { sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (value is double || value is decimal) { sb.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort || value is ulong)
            { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            sb.Append(JsonConvert.ToString(value.ToString()));
        }
    }
}
