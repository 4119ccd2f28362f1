// Stand-in for the Unity engine (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJavaException): not the engine and
// no Java VM. The device's Java side is a plain host stand-in: the classes and members that the program reaches answer from
// the engine's own settings (the activity, its context and package manager, the package name and version, the memory in
// use); a test may set static fields or add methods through Host. Any other member fails as Java's NoSuchMethodError would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message, string javaStackTrace) : base(message) { this.javaStackTrace = javaStackTrace; }
        public string javaStackTrace { get; private set; }
    }

    public class AndroidJavaObject : IDisposable
    {
        // ---- stand-in only: the Java side ----
        public static class Host
        {
            // "class.method" -> the method's body (the object called on, its arguments) -> the result
            public static readonly Dictionary<string, Func<AndroidJavaObject, object[], object>> Methods = new Dictionary<string, Func<AndroidJavaObject, object[], object>>();
            // "class.field" -> value of static fields (objects' fields live on the object)
            public static readonly Dictionary<string, object> StaticFields = new Dictionary<string, object>();
            public static string DeviceToken = "";

            static Host() { Reset(); }

            public static void Reset()
            {
                Methods.Clear(); StaticFields.Clear(); DeviceToken = "";
                const string activity = "com.unity3d.player.UnityPlayerActivity";
                StaticFields["com.unity3d.player.UnityPlayer.currentActivity"] = new AndroidJavaObject(activity, true);
                Methods[activity + ".getApplicationContext"] = (self, a) => self;
                Methods[activity + ".getPackageName"] = (self, a) => Application.identifier;
                Methods[activity + ".getPackageManager"] = (self, a) => new AndroidJavaObject("android.content.pm.PackageManager", true);
                Methods[activity + ".getDeviceToken"] = (self, a) => DeviceToken;
                Methods[activity + ".deleteDeviceToken"] = (self, a) => { DeviceToken = ""; return null; };
                Methods["android.content.pm.PackageManager.getPackageInfo"] = (self, a) =>
                {
                    var info = new AndroidJavaObject("android.content.pm.PackageInfo", true);
                    info.m_Fields["packageName"] = a.Length > 0 ? a[0] : Application.identifier;
                    info.m_Fields["versionName"] = Application.version;
                    info.m_Fields["versionCode"] = 1;
                    return info;
                };
                Methods["jp.selririx.colome.lib.ColomeNativePlugin.getUsedMemorySize"] = (self, a) => System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 / 1024L;
            }
        }

        readonly string m_Class;
        readonly Dictionary<string, object> m_Fields = new Dictionary<string, object>();

        AndroidJavaObject(string className, bool _) { m_Class = className; }
        public AndroidJavaObject(string className, params object[] args) { m_Class = className; }

        object Invoke(string method, object[] args)
        {
            Func<AndroidJavaObject, object[], object> body;
            if (!Host.Methods.TryGetValue(m_Class + "." + method, out body))
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no method with name='" + method + "' in class L" + m_Class.Replace('.', '/') + ";", "");
            return body(this, args ?? new object[0]);
        }

        static T As<T>(object v)
        {
            if (v == null) return default(T);
            if (v is T) return (T)v;
            return (T)Convert.ChangeType(v, typeof(T));
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return As<ReturnType>(Invoke(methodName, args)); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return As<ReturnType>(Invoke(methodName, args)); }

        public FieldType Get<FieldType>(string fieldName)
        {
            object v;
            if (!m_Fields.TryGetValue(fieldName, out v)) throw new AndroidJavaException("java.lang.NoSuchFieldError: no field with name='" + fieldName + "' in class L" + m_Class.Replace('.', '/') + ";", "");
            return As<FieldType>(v);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            object v;
            if (!Host.StaticFields.TryGetValue(m_Class + "." + fieldName, out v)) throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field with name='" + fieldName + "' in class L" + m_Class.Replace('.', '/') + ";", "");
            return As<FieldType>(v);
        }

        // the Java reference is let go; the Java object itself lives on (others may hold it)
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
