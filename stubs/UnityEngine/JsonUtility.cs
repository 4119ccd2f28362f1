// Stand-in for the Unity engine (UnityEngine.JsonUtility): not the engine; JSON through Newtonsoft.Json with Unity's rules:
// public fields and [SerializeField] private fields (not properties, not [NonSerialized]), Unity objects as instance ids,
// ISerializationCallbackReceiver called around it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var r = new List<MemberInfo>();
                // Fields are filtered only by these flags and by delegate type, so a Dictionary
                // field, or a field whose class lacks [Serializable], is still written and read by
                // Newtonsoft.Json here, whereas Unity skips such fields.
                for (var bt = t; bt != null && bt != typeof(object) && !StandIn.Blank.IsCoreBase(bt); bt = bt.BaseType)
                    r.InsertRange(0, bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                return r;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = true; p.Writable = true;
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(t))
                {
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
            protected override JsonContract CreateContract(Type t)
            {
                // MonoBehaviour and ScriptableObject keep a normal contract so that passing one to
                // ToJson writes its fields, but a field that refers to one is then written inline
                // with all its fields, whereas Unity writes every field holding a Unity object as
                // an instanceID.
                if (typeof(Object).IsAssignableFrom(t) && !typeof(MonoBehaviour).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t))
                {
                    var c = CreateObjectContract(t);
                    c.Converter = new ObjectRef();
                    return c;
                }
                return base.CreateContract(t);
            }
        }
        // Unity writes references to engine objects as {"instanceID": n}; they are not restored here.
        class ObjectRef : JsonConverter
        {
            public override bool CanConvert(Type t) { return true; }
            public override void WriteJson(JsonWriter w, object v, JsonSerializer s)
            {
                w.WriteStartObject(); w.WritePropertyName("instanceID"); w.WriteValue(v == null ? 0 : ((Object)v).GetInstanceID()); w.WriteEndObject();
            }
            public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s) { r.Skip(); return existing; }
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            NullValueHandling = NullValueHandling.Include,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };
        static JsonSerializerSettings Pretty(bool pretty)
        {
            var s = s_Settings; if (!pretty) return s;
            return new JsonSerializerSettings { ContractResolver = s.ContractResolver, NullValueHandling = s.NullValueHandling, ObjectCreationHandling = s.ObjectCreationHandling, ReferenceLoopHandling = s.ReferenceLoopHandling, Formatting = Formatting.Indented };
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, Pretty(prettyPrint));
        }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return JsonConvert.DeserializeObject(json, type, s_Settings);
        }
    }
}
