using System.Linq;
using Newtonsoft.Json.Linq;

namespace Tangle.App.Preferences
{
    /// <summary>
    /// Edits a preferences array whose elements are objects holding one key each, e.g.
    /// [{"MicEnabled": false}, {"UserVolumes": {"12": 0.5}}]. Each edit returns the array.
    /// </summary>
    public static class JsonUtilities
    {
        /// <summary>The element holding the key, or null.</summary>
        public static JObject GetObjectFromArray(JArray array, string key)
            => array.OfType<JObject>().FirstOrDefault(element => element.ContainsKey(key));

        /// <summary>The value stored under the key, or null.</summary>
        public static JToken GetTokenFromArray(JArray array, string key) => GetObjectFromArray(array, key)?[key];

        public static JArray AddTokenToJson<T>(JArray array, string key, T value)
        {
            array.Add(new JObject { [key] = ToToken(value) });
            return array;
        }

        public static JArray OverwriteTokenInJson<T>(JArray array, string key, T value)
        {
            GetObjectFromArray(array, key)[key] = ToToken(value);
            return array;
        }

        public static JArray OverwriteObjectInJson(JArray array, string key, JObject jObject)
        {
            GetObjectFromArray(array, key)[key] = jObject;
            return array;
        }

        internal static JToken ToToken<T>(T value) => value == null ? JValue.CreateNull() : JToken.FromObject(value);
    }
}
