// Replacement for JsonFx.Json (JsonNameAttribute): written from the program's calls; read by the Newtonsoft.Json contract resolver in JsonReader.cs.
using System;

namespace JsonFx.Json
{
    /// <summary>Names a field, property or enum member in the JSON text.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public class JsonNameAttribute : Attribute
    {
        public JsonNameAttribute() { }
        public JsonNameAttribute(string jsonName) { Name = jsonName; }
        public string Name { get; set; }
    }
}
