// Stand-in for the Unity engine: Debug, Application, PlayerPrefs (a JSON file), JsonUtility (over
// Newtonsoft.Json) and the Android bridge as a device that only logs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>Each call prints one line to stdout.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>version and identifier are host settings; OpenURL prints "OpenURL &lt;url&gt;".</summary>
    public static class Application
    {
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.example.checkers";

        public static NetworkReachability internetReachability =>
            Engine.NetworkOn ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    /// <summary>Strings kept in the file Engine.PrefsFile names (a JSON object, written on each SetString), or in memory.</summary>
    public static class PlayerPrefs
    {
        private static readonly object Gate = new object();
        private static Dictionary<string, string> values = new Dictionary<string, string>();
        private static string file;

        internal static string File
        {
            get
            {
                lock (Gate)
                {
                    return file;
                }
            }
            set
            {
                lock (Gate)
                {
                    file = value;
                    values = value != null && System.IO.File.Exists(value)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(value)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                }
            }
        }

        public static void SetString(string key, string value)
        {
            lock (Gate)
            {
                values[key] = value ?? "";
                if (file != null) System.IO.File.WriteAllText(file, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (Gate)
            {
                return values.TryGetValue(key, out string value) ? value : defaultValue;
            }
        }
    }

    /// <summary>
    /// JSON over public fields (and [SerializeField] ones), not properties, via Newtonsoft.Json. As in
    /// Unity: null strings, arrays and lists are written as "" and []; missing fields keep their
    /// defaults; the JSON must be an object (ArgumentException otherwise); null or "" gives default(T).
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Settings);

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default(T);
            if (!json.TrimStart().StartsWith("{")) throw new ArgumentException("JSON must represent an object type.");
            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly)
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.ValueProvider = new NotNull(property.ValueProvider, ((FieldInfo)member).FieldType);
                return property;
            }
        }

        // Reads a null string, array or list as "" or an empty one, as Unity writes them.
        private sealed class NotNull : IValueProvider
        {
            private readonly IValueProvider inner;
            private readonly Type type;

            public NotNull(IValueProvider inner, Type type)
            {
                this.inner = inner;
                this.type = type;
            }

            public void SetValue(object target, object value) => inner.SetValue(target, value);

            public object GetValue(object target)
            {
                object value = inner.GetValue(target);
                if (value != null || type == typeof(string)) return value ?? "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(type) : null;
            }
        }
    }

    /// <summary>
    /// There is no Android device: each call prints one line, "Android: &lt;object&gt;.&lt;call&gt;
    /// &lt;member&gt;(&lt;args&gt;)". Call, CallStatic, Get and GetStatic answer a new stand-in object
    /// when T is AndroidJavaObject, else default(T) (so size() is 0).
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        private readonly string described;

        public AndroidJavaObject(string className, params object[] args) : this(className, false)
        {
            Console.WriteLine("Android: new " + className + "(" + Format(args) + ")");
        }

        internal AndroidJavaObject(string described, bool quiet)
        {
            this.described = described;
        }

        public void Call(string methodName, params object[] args) => Answer<object>("Call", methodName, args);
        public T Call<T>(string methodName, params object[] args) => Answer<T>("Call", methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>("CallStatic", methodName, args);
        public T Get<T>(string fieldName) => Answer<T>("Get", fieldName, null);
        public T GetStatic<T>(string fieldName) => Answer<T>("GetStatic", fieldName, null);
        public override string ToString() => described;

        public void Dispose()
        {
        }

        private T Answer<T>(string kind, string member, object[] args)
        {
            string call = member + (args == null ? "" : "(" + Format(args) + ")");
            Console.WriteLine("Android: " + described + "." + kind + " " + call);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(described + "." + call, true) : default(T);
        }

        private static string Format(object[] args)
        {
            return string.Join(", ", (args ?? new object[] { null }).Select(a => a == null ? "null" : a is string s ? "\"" + s + "\"" : a.ToString()));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
        }
    }
}
