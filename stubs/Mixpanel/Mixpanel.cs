// Stand-in for the Mixpanel Unity SDK (namespace mixpanel): nothing leaves the machine. Each tracked event
// and each people update is recorded in Mixpanel.Sent (in the shape Mixpanel sends: {event, properties} or
// {$distinct_id, $set|$add}) and queued; Flush writes the queue to the log. Before Init, after Disable and
// while opted out, nothing is recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace mixpanel
{
    public class Value
    {
        object _primitive;
        Dictionary<string, Value> _fields;

        public Value() { }
        Value(object primitive) => _primitive = primitive;

        public Value this[string key]
        {
            get => _fields != null && _fields.TryGetValue(key, out var v) ? v : null;
            set => (_fields ??= new Dictionary<string, Value>())[key] = value;
        }

        public static implicit operator Value(string v) => new Value(v);
        public static implicit operator Value(bool v) => new Value(v);
        public static implicit operator Value(int v) => new Value(v);
        public static implicit operator Value(double v) => new Value(v);

        internal IEnumerable<KeyValuePair<string, Value>> Fields => _fields ?? Enumerable.Empty<KeyValuePair<string, Value>>();
        internal object ToPlain() => _fields != null ? _fields.ToDictionary(p => p.Key, p => p.Value?.ToPlain()) : _primitive;
        internal Value Copy() => _fields == null ? new Value(_primitive) : new Value { _fields = _fields.ToDictionary(p => p.Key, p => p.Value?.Copy()) };

        public override string ToString() => _fields != null ? JsonConvert.SerializeObject(ToPlain()) : Convert.ToString(_primitive, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static class Mixpanel
    {
        static bool s_Initialized, s_OptedOut;
        static string s_DistinctId;
        static readonly Dictionary<string, Value> s_SuperProperties = new Dictionary<string, Value>();
        static readonly Dictionary<string, double> s_TimedEvents = new Dictionary<string, double>();
        static readonly List<Value> s_Queue = new List<Value>();

        // Stand-in member: everything recorded since the last engine reset, in order.
        public static readonly List<Value> Sent = new List<Value>();

        static Mixpanel() => EngineLoop.ResetHandlers += () =>
        {
            s_Initialized = s_OptedOut = false; s_DistinctId = null;
            s_SuperProperties.Clear(); s_TimedEvents.Clear(); s_Queue.Clear(); Sent.Clear();
        };

        static bool Recording => s_Initialized && !s_OptedOut;

        public static void Init()
        {
            s_Initialized = true;
            s_DistinctId ??= Guid.NewGuid().ToString();
        }

        public static void Disable() => s_Initialized = false;

        // Opting out also drops what is queued and the super properties.
        public static void OptOutTracking()
        {
            s_OptedOut = true;
            s_Queue.Clear(); s_SuperProperties.Clear(); s_TimedEvents.Clear();
        }

        public static void OptInTracking() => s_OptedOut = false;

        public static void Identify(string uniqueId) => s_DistinctId = uniqueId;

        public static void Alias(string alias)
        {
            var props = new Value();
            props["alias"] = alias;
            Track("$create_alias", props);
        }

        public static void Track(string eventName) => Track(eventName, new Value());

        // Super properties first, then the event's own; a running timed event of that name adds $duration.
        public static void Track(string eventName, Value properties)
        {
            // This stub adds only distinct_id, time and, for a timed event, $duration. The
            // Mixpanel SDK also adds its own library and device properties to each event.
            if (!Recording) return;
            var props = new Value();
            foreach (var p in s_SuperProperties) props[p.Key] = p.Value;
            foreach (var p in properties.Fields) props[p.Key] = p.Value?.Copy();
            props["distinct_id"] = s_DistinctId;
            props["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000d;
            if (s_TimedEvents.Remove(eventName, out var start)) props["$duration"] = Time.realtimeSinceStartupAsDouble - start;
            var sent = new Value();
            sent["event"] = eventName;
            sent["properties"] = props;
            Record(sent);
        }

        public static void StartTimedEvent(string eventName)
        {
            if (Recording) s_TimedEvents[eventName] = Time.realtimeSinceStartupAsDouble;
        }

        public static void Register(string key, Value value)
        {
            if (Recording) s_SuperProperties[key] = value.Copy();
        }

        public static void RegisterOnce(string key, Value value)
        {
            if (!s_SuperProperties.ContainsKey(key)) Register(key, value);
        }

        public static void Unregister(string key) => s_SuperProperties.Remove(key);

        // A new anonymous id; super properties and timed events are dropped.
        public static void Reset()
        {
            s_DistinctId = Guid.NewGuid().ToString();
            s_SuperProperties.Clear(); s_TimedEvents.Clear();
        }

        public static void Flush()
        {
            foreach (var v in s_Queue) Debug.Log("Mixpanel: " + v);
            s_Queue.Clear();
        }

        static void Record(Value v)
        {
            Sent.Add(v);
            s_Queue.Add(v);
        }

        public static class People
        {
            public static string Email { set => Set("$email", value); }
            public static string Name { set => Set("$name", value); }

            public static void Set(string property, Value to) => Engage("$set", property, to);
            public static void Increment(string property, Value by) => Engage("$add", property, by);

            static void Engage(string operation, string property, Value value)
            {
                if (!Recording) return;
                var change = new Value();
                change[property] = value.Copy();
                var sent = new Value();
                sent["$distinct_id"] = s_DistinctId;
                sent[operation] = change;
                Record(sent);
            }
        }
    }
}
