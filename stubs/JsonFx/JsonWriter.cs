// Replacement for JsonFx.Json (JsonWriter): written from the program's calls; hands on to Newtonsoft.Json.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace JsonFx.Json
{
    /// <summary>Writes public fields and read/write properties, names from [JsonName], enums by name.</summary>
    public class JsonWriter : IDisposable
    {
        readonly TextWriter output;

        public JsonWriter(TextWriter output) { this.output = output; }
        public JsonWriter(StringBuilder output) : this(new StringWriter(output)) { }

        public void Write(object value)
        {
            JsonFxContract.WriteSerializer.Serialize(output, value);
            output.Flush();
        }

        public static string Serialize(object value)
        {
            var sb = new StringBuilder();
            new JsonWriter(sb).Write(value);
            return sb.ToString();
        }

        public void Dispose() { }
    }
}
