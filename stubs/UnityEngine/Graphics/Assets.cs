// Stand-in for UnityEngine.TextAsset, JsonUtility, QualitySettings, UnityEngine.Profiling.Profiler and
// UnityEngine.Device (Unity engine). JsonUtility goes through Newtonsoft.Json with Unity's rules: fields
// only (public or [SerializeField], not [NonSerialized]), of serializable types; no properties, no
// dictionaries; lists and arrays are replaced, not appended to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        [SerializeField] string m_Text;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; }

        public string text => m_Text;
        public byte[] bytes => Encoding.UTF8.GetBytes(m_Text);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFields(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, s_Settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);

        sealed class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Object.SerializedFields(objectType).Where(f => Serializable(f.FieldType)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }

            // References to engine objects are left out (Unity writes instance ids there).
            static bool Serializable(Type t)
            {
                if (t.IsArray) return Serializable(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (typeof(Object).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return false;
                return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage != null ? userMessage + "\n" + message : message) { }
    }

    // Failures log an assertion, or throw AssertionException when raiseExceptions is set (Unity's default is to log).
    public static class Assert
    {
        public static bool raiseExceptions = false;

        static void Fail(string failure, string expected, string userMessage)
        {
            var message = "Assertion failure. " + failure + "\nExpected: " + expected;
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.Assert(false, userMessage != null ? userMessage + "\n" + message : message);
        }

        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", "True", message); }
        public static void IsNotNull<T>(T value, string message = null) where T : class { if (value == null || (value is Object o && !o)) Fail("Value was Null", "Value was not Null", message); }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are not equal.", $"{actual} == {expected}", message);
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        // The memory the process has reserved (its working set).
        public static long GetTotalReservedMemoryLong() => Environment.WorkingSet;
    }
}

namespace UnityEngine.Device
{
    // The simulator-aware twins of UnityEngine.Application and Screen; on a player they are the same.
    public static class Application
    {
        public static string persistentDataPath => UnityEngine.Application.persistentDataPath;
    }

    public static class Screen { }
}

// Namespaces the files import without using a type of them.
namespace Unity.Profiling { internal static class NamespaceAnchor { } }
namespace UnityEngine.Jobs { internal static class NamespaceAnchor { } }
namespace UnityEngine.Windows { internal static class NamespaceAnchor { } }
namespace UnityEngine.UIElements { internal static class NamespaceAnchor { } }
