// Stand-in for JalroLix.AbsurdServer bits (the backend SDK's stored objects): a header shared by
// every bit and a typed payload `data`; clones and payload conversions are JSON round trips.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalroLix.AbsurdServer
{
    public abstract class AbstractBit
    {
        public uint bitId;
        public uint serverId;
        public uint appId;
        public uint userId;
        public string type;
        public string createdAt;
        public string updatedAt;
        public bool isPrivate;

        // The payload as an object; Bit<T> hides it with its typed `data` field.
        [JsonIgnore] public object data => Payload;
        protected abstract object Payload { get; }

        internal Bit<TOut> ConvertTo<TOut>() => JObject.FromObject(this).ToObject<Bit<TOut>>();
    }

    public class Bit<T> : AbstractBit
    {
        public new T data;
        protected override object Payload => data;

        public Bit<T> Clone() => ConvertTo<T>();

        public Bit<JObject> CloneToJObjectBit() => ConvertTo<JObject>();
    }

    public static class BitExtensions
    {
        public static Bit<T> CloneFromJObjectTo<T>(this Bit<JObject> bit) => bit.ConvertTo<T>();
    }
}
